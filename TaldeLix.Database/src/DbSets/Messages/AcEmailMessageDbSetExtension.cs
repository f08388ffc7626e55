/*
 * Extension methods on a context that exposes an EmailMessages set build Entity Framework Core
 * queries and change-tracking calls for email messages. Query methods return IQueryable without
 * running it, so callers can add filters, ordering or paging before the database executes the
 * query. GetEmailMessageById is the exception and runs at once. Private IQueryable overloads hold
 * the shared sender-or-recipient predicates, and public overloads apply them either to the whole
 * set or after narrowing by context id. Add, update and remove only change entity states in the
 * change tracker, and nothing is written until the caller saves the context.
 */
using TaldeLix.Interfaces.Messages;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace TaldeLix.Database.DbSets.Messages;

public static class AcEmailMessageDbSetExtension
{
    #region Get singles

    /// <summary>
    /// FirstOrDefault runs the query against the database straight away and returns null when no
    /// row has this id. An entity that was added but not yet saved is not found here.
    /// </summary>
    public static TEmailMessage? GetEmailMessageById<TEmailMessage>(this IAcEmailMessageDbSet<TEmailMessage> ctx, Guid emailMessageId)
        where TEmailMessage : class, IAcEmailMessageBase
    {
        return ctx.EmailMessages.FirstOrDefault(x => x.Id == emailMessageId);
    }

    #endregion

    #region Get queryables

    public static IQueryable<TEmailMessage> GetEmailMessagesByContextId<TEmailMessage>(this IAcEmailMessageDbSet<TEmailMessage> ctx, Guid contextId)
        where TEmailMessage : class, IAcEmailMessageBase
    {
        return ctx.EmailMessages.Where(x => x.ContextId == contextId);
    }

    public static IQueryable<TEmailMessage> GetEmailMessagesBySenderEmailAddress<TEmailMessage>(this IAcEmailMessageDbSet<TEmailMessage> ctx, string senderEmailAddress)
        where TEmailMessage : class, IAcEmailMessageBase
    {
        return ctx.EmailMessages.Where(x => x.EmailAddress == senderEmailAddress);
    }

    public static IQueryable<TEmailMessage> GetEmailMessagesBySenderId<TEmailMessage>(this IAcEmailMessageDbSet<TEmailMessage> ctx, Guid senderId)
        where TEmailMessage : class, IAcEmailMessageBase
    {
        return ctx.EmailMessages.Where(x => x.SenderId == senderId);
    }

    /// <summary>
    /// The message type must expose Recipients. TEmailRecipient cannot be inferred from the
    /// arguments, so callers must name both type arguments.
    /// </summary>
    public static IQueryable<TEmailMessage> GetEmailMessagesByRecipientId<TEmailMessage, TEmailRecipient>(this IAcEmailMessageDbSet<TEmailMessage> ctx, Guid recipientId)
        where TEmailMessage : class, IAcEmailMessageBase, IAcEmailRecipientsRelation<TEmailRecipient>
        where TEmailRecipient : IAcEmailRecipientBase
    {
        return ctx.EmailMessages.Where(x => x.Recipients.Any(recipient => recipient.RecipientId == recipientId));
    }

    /// <summary>
    /// This takes an IQueryable so it can be chained after other filters such as the context
    /// filter. A message matches when the id is its sender or any of its recipients. Because it is
    /// a Where filter, a message where the id is both sender and recipient still appears once.
    /// </summary>
    private static IQueryable<TEmailMessage> GetEmailMessagesBySenderIdOrRecipientId<TEmailMessage, TEmailRecipient>(this IQueryable<TEmailMessage> queryableEmails, Guid senderIdOrRecipientId)
        where TEmailMessage : class, IAcEmailMessageBase, IAcEmailRecipientsRelation<TEmailRecipient>
        where TEmailRecipient : IAcEmailRecipientBase
    {
        return queryableEmails.Where(x => x.SenderId == senderIdOrRecipientId || x.Recipients.Any(recipient => recipient.RecipientId == senderIdOrRecipientId));
    }

    public static IQueryable<TEmailMessage> GetEmailMessages<TEmailMessage, TEmailRecipient>(this IAcEmailMessageDbSet<TEmailMessage> ctx, Guid senderIdOrRecipientId)
        where TEmailMessage : class, IAcEmailMessageBase, IAcEmailRecipientsRelation<TEmailRecipient>
        where TEmailRecipient : IAcEmailRecipientBase
    {
        return ctx.EmailMessages.GetEmailMessagesBySenderIdOrRecipientId<TEmailMessage, TEmailRecipient>(senderIdOrRecipientId);
    }

    /// <summary>
    /// The context filter is applied first, so a result must satisfy both the context id and the
    /// sender-or-recipient test.
    /// </summary>
    public static IQueryable<TEmailMessage> GetEmailMessages<TEmailMessage, TEmailRecipient>(this IAcEmailMessageDbSet<TEmailMessage> ctx, Guid contextId, Guid senderIdOrRecipientId)
        where TEmailMessage : class, IAcEmailMessageBase, IAcEmailRecipientsRelation<TEmailRecipient>
        where TEmailRecipient : IAcEmailRecipientBase
    {
        return ctx.EmailMessages.Where(x => x.ContextId == contextId).GetEmailMessagesBySenderIdOrRecipientId<TEmailMessage, TEmailRecipient>(senderIdOrRecipientId);
    }

    /// <summary>
    /// A message matches if either id appears as the sender or as any recipient. For example, with
    /// userId A and userProductMappingId B, a message sent by C to B matches, and a message from A
    /// to C also matches.
    /// </summary>
    private static IQueryable<TEmailMessage> GetEmailMessagesByUserIdOrUpmId<TEmailMessage, TEmailRecipient>(this IQueryable<TEmailMessage> queryableEmails, Guid userId, Guid userProductMappingId)
        where TEmailMessage : class, IAcEmailMessageBase, IAcEmailRecipientsRelation<TEmailRecipient>
        where TEmailRecipient : IAcEmailRecipientBase
    {
        return queryableEmails.Where(x => x.SenderId == userId || x.SenderId == userProductMappingId || x.Recipients.Any(recipient => recipient.RecipientId == userId || recipient.RecipientId == userProductMappingId));
    }

    public static IQueryable<TEmailMessage> GetEmailMessagesByUserIdOrUpmId<TEmailMessage, TEmailRecipient>(this IAcEmailMessageDbSet<TEmailMessage> ctx, Guid userId, Guid userProductMappingId)
        where TEmailMessage : class, IAcEmailMessageBase, IAcEmailRecipientsRelation<TEmailRecipient>
        where TEmailRecipient : IAcEmailRecipientBase
    {
        return ctx.EmailMessages.GetEmailMessagesByUserIdOrUpmId<TEmailMessage, TEmailRecipient>(userId, userProductMappingId);
    }

    /// <summary>
    /// This returns the whole set with no filter applied.
    /// </summary>
    public static IQueryable<TEmailMessage> GetAllEmailMessages<TEmailMessage, TEmailRecipient>(this IAcEmailMessageDbSet<TEmailMessage> ctx)
        where TEmailMessage : class, IAcEmailMessageBase, IAcEmailRecipientsRelation<TEmailRecipient>
        where TEmailRecipient : IAcEmailRecipientBase
    {
        return ctx.EmailMessages;
    }

    public static IQueryable<TEmailMessage> GetEmailMessages<TEmailMessage, TEmailRecipient>(this IAcEmailMessageDbSet<TEmailMessage> ctx, Guid contextId, Guid userId, Guid userProductMappingId)
        where TEmailMessage : class, IAcEmailMessageBase, IAcEmailRecipientsRelation<TEmailRecipient>
        where TEmailRecipient : IAcEmailRecipientBase
    {
        // GetEmailMessagesByContextId returns an IQueryable, so the call resolves to the private
        // IQueryable overload and not to this public one.
        return ctx.GetEmailMessagesByContextId(contextId).GetEmailMessagesByUserIdOrUpmId<TEmailMessage, TEmailRecipient>(userId, userProductMappingId);
    }

    /// <summary>
    /// ids is an IQueryable, so the id list is composed into the same query and is not loaded
    /// first. An empty ids query matches no messages.
    /// </summary>
    private static IQueryable<TEmailMessage> GetEmailMessagesByIds<TEmailMessage, TEmailRecipient>(this IQueryable<TEmailMessage> queryableEmails, IQueryable<Guid> ids)
        where TEmailMessage : class, IAcEmailMessageBase, IAcEmailRecipientsRelation<TEmailRecipient>
        where TEmailRecipient : IAcEmailRecipientBase
    {
        return queryableEmails.Where(x => ids.Any(id => id == x.SenderId) || x.Recipients.Any(recipient => ids.Any(id => id == recipient.RecipientId)));
    }

    public static IQueryable<TEmailMessage> GetEmailMessagesByIds<TEmailMessage, TEmailRecipient>(this IAcEmailMessageDbSet<TEmailMessage> ctx, IQueryable<Guid> ids)
        where TEmailMessage : class, IAcEmailMessageBase, IAcEmailRecipientsRelation<TEmailRecipient>
        where TEmailRecipient : IAcEmailRecipientBase
    {
        return ctx.EmailMessages.GetEmailMessagesByIds<TEmailMessage, TEmailRecipient>(ids);
    }

    /// <summary>
    /// The messages are narrowed by context first, and then by sender or recipient membership in
    /// ids.
    /// </summary>
    public static IQueryable<TEmailMessage> GetEmailMessagesByIds<TEmailMessage, TEmailRecipient>(this IAcEmailMessageDbSet<TEmailMessage> ctx, Guid contextId, IQueryable<Guid> ids)
        where TEmailMessage : class, IAcEmailMessageBase, IAcEmailRecipientsRelation<TEmailRecipient>
        where TEmailRecipient : IAcEmailRecipientBase
    {
        return ctx.GetEmailMessagesByContextId(contextId).GetEmailMessagesByIds<TEmailMessage, TEmailRecipient>(ids);
    }

    #endregion

    #region Add single

    public static bool AddEmailMessage<TEmailMessage>(this IAcEmailMessageDbSet<TEmailMessage> ctx, TEmailMessage emailMessage)
        where TEmailMessage : class, IAcEmailMessageBase
    {
        // Add only marks the entity for insertion. The method returns true when the returned
        // entry's state is Added.
        return ctx.EmailMessages.Add(emailMessage).State == EntityState.Added;
    }

    #endregion

    #region Update single

    public static bool UpdateEmailMessage<TEmailMessage>(this IAcEmailMessageDbSet<TEmailMessage> ctx, TEmailMessage emailMessage)
        where TEmailMessage : class, IAcEmailMessageBase
    {
        // Update attaches the entity and its reachable graph. If EF Core tracks it in a state
        // other than Modified, the method returns false.
        return ctx.EmailMessages.Update(emailMessage).State == EntityState.Modified;
    }

    #endregion

    #region Remove single

    public static bool RemoveEmailMessage<TEmailMessage>(this IAcEmailMessageDbSet<TEmailMessage> ctx, Guid emailMessageId)
        where TEmailMessage : class, IAcEmailMessageBase
    {
        // Loading by id costs a database query before the removal is tracked.
        var emailMessage = ctx.GetEmailMessageById(emailMessageId);
        // A missing message counts as success: when nothing is found the method returns true
        // without calling Remove.
        return emailMessage == null || ctx.RemoveEmailMessage(emailMessage);
    }

    public static bool RemoveEmailMessage<TEmailMessage>(this IAcEmailMessageDbSet<TEmailMessage> ctx, TEmailMessage emailMessage)
        where TEmailMessage : class, IAcEmailMessageBase
    {
        // Removing an entity that was added but never saved detaches it, which leaves the state at
        // Detached, so the method returns false.
        return ctx.EmailMessages.Remove(emailMessage).State == EntityState.Deleted;
    }

    #endregion

}
