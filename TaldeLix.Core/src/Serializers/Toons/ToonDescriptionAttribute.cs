using System;

namespace TaldeLix.Core.Serializers.Toons
{
    /// <summary>
    /// Enhanced property/class description for TOON serializer with Constraints and Examples support.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ToonDescriptionAttribute : Attribute
    {
        /// <summary>Property description</summary>
        public string Description { get; }
        
        /// <summary>Purpose description</summary>
        public string? Purpose { get; set; }
        
        /// <summary>Constraints (e.g., "Min 3, Max 50 characters")</summary>
        public string? Constraints { get; set; }
        
        /// <summary>Example values (comma-separated)</summary>
        public string? Examples { get; set; }
        
        /// <summary>Whether this property is a primary key</summary>
        public bool? IsPrimaryKey { get; set; }
        
        /// <summary>Foreign key property name</summary>
        public string? ForeignKey { get; set; }
        
        /// <summary>Navigation relationship type</summary>
        public ToonRelationType? Navigation { get; set; }
        
        /// <summary>Related property name for navigation</summary>
        public string? InverseProperty { get; set; }
        
        /// <summary>Related table name</summary>
        public string? TableName { get; set; }
        
        /// <param name="description">Property description</param>
        public ToonDescriptionAttribute(string description)
        {
            // A null description fails at construction, so ToString can always print the
            // Description part without a check.
            Description = description ?? throw new ArgumentNullException(nameof(description));
        }
        
        /// <summary>
        /// Only Description, Purpose, Constraints and Examples are printed; key, navigation and
        /// table settings never appear here.
        /// </summary>
        public override string ToString()
        {
            var parts = new System.Collections.Generic.List<string>
            {
                $"Description: {Description}"
            };
            
            // Null and empty values are both skipped, so an empty Purpose adds no "Purpose: "
            // entry.
            if (!string.IsNullOrEmpty(Purpose)) parts.Add($"Purpose: {Purpose}");
            if (!string.IsNullOrEmpty(Constraints)) parts.Add($"Constraints: {Constraints}");
            if (!string.IsNullOrEmpty(Examples)) parts.Add($"Examples: {Examples}");
            
            // Parts join with ", ", so commas inside Examples blend with the separators, e.g.
            // "Examples: a, b".
            return string.Join(", ", parts);
        }
    }
}
