/*
 * Exposes stored email messages on a context as a DbSet named EmailMessages, typed by the message
 * entity.
 */
using TaldeLix.Interfaces.Messages;
using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbSets.Messages;

public interface IAcEmailMessageDbSet<TEmailMessage> where TEmailMessage : class, IAcEmailMessageBase
{
    DbSet<TEmailMessage> EmailMessages { get; set; }
}
