using TaldeLix.Interfaces.Entities;

namespace TaldeLix.Interfaces.Messages;

/// <summary>
/// A stored e-mail message: the context it belongs to and its sender, by id and by address.
/// </summary>
public interface IAcEmailMessageBase : IEntityGuid
{
    Guid ContextId { get; set; }
    Guid SenderId { get; set; }
    string EmailAddress { get; set; }
}

/// <summary>
/// One recipient of an e-mail message.
/// </summary>
public interface IAcEmailRecipientBase
{
    Guid RecipientId { get; set; }
}

/// <summary>
/// A message with its recipients.
/// </summary>
public interface IAcEmailRecipientsRelation<TEmailRecipient> where TEmailRecipient : IAcEmailRecipientBase
{
    List<TEmailRecipient> Recipients { get; set; }
}
