/*
 * Declares what every context exposes: a name callers may reassign and a session Guid they can
 * only read.
 */
using TaldeLix.Core.Extensions;
using TaldeLix.Entities.Server.LogItems;
using Microsoft.EntityFrameworkCore;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace TaldeLix.Database.DbContexts;

public interface IAcDbContextBase
{
    public string Name { get; set; }
    public Guid SessionId { get; }
}
