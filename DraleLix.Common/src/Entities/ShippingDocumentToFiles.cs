/*
 * Link row in fbShippingDocumentToFiles that pairs a stored file with a shipping document and tags
 * it with a document type, with navigations to both ends.
 */
using System.ComponentModel.DataAnnotations.Schema;
using DraleLix.Common.Interfaces;
using LinqToDB.Mapping;
using Mango.Nop.Core.Entities;
using Newtonsoft.Json;

namespace DraleLix.Common.Entities;

[System.ComponentModel.DataAnnotations.Schema.Table("fbShippingDocumentToFiles")]
[LinqToDB.Mapping.Table("fbShippingDocumentToFiles")]
public class ShippingDocumentToFiles : MgEntityBase, IShippingDocumentToFiles
{
    public int FilesId { get; set; }
    public int ShippingDocumentId { get; set; }
    public int DocumentTypeId { get; set; }
    /// <summary>
    /// Typed view of DocumentTypeId that is neither a column nor serialized; the plain casts store
    /// any enum value as its integer and read any stored integer back, even one with no named
    /// member.
    /// </summary>
    [NotColumn, NotMapped, JsonIgnore, System.Text.Json.Serialization.JsonIgnore] public DocumentType DocumentType { get => (DocumentType)DocumentTypeId; set => DocumentTypeId = (int)value; }

    #region LinqToDB

    [Association(OtherKey = nameof(Entities.Files.Id), ThisKey = nameof(FilesId), CanBeNull = true)]
    public Files? ShippingDocumentFile { get; set; }

    [Association(OtherKey = nameof(DraleLix.Common.Entities.ShippingDocument.Id), ThisKey = nameof(ShippingDocumentId), CanBeNull = true)]
    public ShippingDocument? ShippingDocument { get; set; }

    #endregion

    [SkipValuesOnUpdate] public DateTime Created { get; set; }
    public DateTime Modified { get; set; }
}
