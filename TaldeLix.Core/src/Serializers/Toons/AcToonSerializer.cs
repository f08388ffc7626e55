using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TaldeLix.Core.Helpers;
using TaldeLix.Core.Serializers.Jsons;
using System.Collections;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace TaldeLix.Core.Serializers.Toons;

/// <summary>
/// High-performance TOON (Token-Oriented Object Notation) serializer.
/// Serializes objects to TOON format - a compact, human-readable data interchange format.
/// 
/// TOON format structure:
/// - @meta section with version and format information
/// - @types section with object type definitions  
/// - @data section with the actual serialized data
/// 
/// Features:
/// - Type metadata caching
/// - Reference handling for circular references and object reuse
/// - Configurable serialization options
/// - Optional inline type hints after primitive values
/// </summary>
public static class AcToonSerializer
{
    #region Constants

    /// <summary>
    /// TOON format version
    /// </summary>
    public const string FormatVersion = "1.0";

    #endregion

    #region Metadata Extraction Utilities

    /// <summary>
    /// Extracts type constraints from CLR type information
    /// </summary>
    private static string ExtractTypeConstraints(Type type)
    {
        var constraints = new List<string>();
        var underlyingType = Nullable.GetUnderlyingType(type);
        // Reference types count as nullable, and so does Nullable<T>. Only non-nullable value
        // types are reported as "required".
        var isNullable = underlyingType != null || !type.IsValueType;
        
        // Nullable constraint (always explicitly show it)
        if (isNullable)
        {
            constraints.Add("nullable");
        }
        else
        {
            constraints.Add("required");
        }

        // Get the actual type for range determination
        var actualType = underlyingType ?? type;
        var typeCode = Type.GetTypeCode(actualType);

        // Numeric type ranges
        switch (typeCode)
        {
            case TypeCode.Byte:
                constraints.Add("range: 0-255");
                break;
            case TypeCode.SByte:
                constraints.Add("range: -128-127");
                break;
            case TypeCode.Int16:
                constraints.Add("range: -32768-32767");
                break;
            case TypeCode.UInt16:
                constraints.Add("range: 0-65535");
                break;
            case TypeCode.Int32:
                constraints.Add("numeric");
                break;
            case TypeCode.UInt32:
                constraints.Add("range: 0-4294967295");
                break;
            case TypeCode.Int64:
                constraints.Add("numeric");
                break;
            case TypeCode.UInt64:
                constraints.Add("numeric, non-negative");
                break;
            case TypeCode.Single:
            case TypeCode.Double:
            case TypeCode.Decimal:
                constraints.Add("numeric");
                break;
            case TypeCode.Boolean:
                constraints.Add("boolean: true|false");
                break;
        }

        // Enum constraints
        if (actualType.IsEnum)
        {
            // Only the first five names are listed. With seven names, for example, the output is
            // "enum: A|B|C|D|E...".
            var enumValues = string.Join("|", Enum.GetNames(actualType).Take(5));
            var enumSuffix = Enum.GetNames(actualType).Length > 5 ? "..." : "";
            constraints.Add($"enum: {enumValues}{enumSuffix}");
        }

        return string.Join(", ", constraints);
    }

    /// <summary>
    /// Extracts DataAnnotations constraints from property attributes
    /// </summary>
    private static string ExtractDataAnnotationConstraints(PropertyInfo prop)
    {
        var constraints = new List<string>();

        // Required
        var requiredAttr = prop.GetCustomAttribute<RequiredAttribute>();
        if (requiredAttr != null)
        {
            constraints.Add("required");
        }

        // Range
        var rangeAttr = prop.GetCustomAttribute<RangeAttribute>();
        if (rangeAttr != null)
        {
            constraints.Add($"range: {rangeAttr.Minimum}-{rangeAttr.Maximum}");
        }

        // MaxLength
        var maxLengthAttr = prop.GetCustomAttribute<MaxLengthAttribute>();
        if (maxLengthAttr != null)
        {
            constraints.Add($"max-length: {maxLengthAttr.Length}");
        }

        // MinLength
        var minLengthAttr = prop.GetCustomAttribute<MinLengthAttribute>();
        if (minLengthAttr != null)
        {
            constraints.Add($"min-length: {minLengthAttr.Length}");
        }

        // StringLength
        var stringLengthAttr = prop.GetCustomAttribute<StringLengthAttribute>();
        if (stringLengthAttr != null)
        {
            if (stringLengthAttr.MinimumLength > 0)
                constraints.Add($"length: {stringLengthAttr.MinimumLength}-{stringLengthAttr.MaximumLength}");
            else
                constraints.Add($"max-length: {stringLengthAttr.MaximumLength}");
        }

        // Email
        if (prop.GetCustomAttribute<EmailAddressAttribute>() != null)
        {
            constraints.Add("email-format");
        }

        // Phone
        if (prop.GetCustomAttribute<PhoneAttribute>() != null)
        {
            constraints.Add("phone-format");
        }

        // Url
        if (prop.GetCustomAttribute<UrlAttribute>() != null)
        {
            constraints.Add("url-format");
        }

        // CreditCard
        if (prop.GetCustomAttribute<CreditCardAttribute>() != null)
        {
            constraints.Add("credit-card-format");
        }

        // RegularExpression
        var regexAttr = prop.GetCustomAttribute<RegularExpressionAttribute>();
        if (regexAttr != null)
        {
            constraints.Add($"pattern: {regexAttr.Pattern}");
        }

        return string.Join(", ", constraints);
    }

    /// <summary>
    /// Merges multiple constraint sources with priority: Custom > DataAnnotations > Inferred > TypeInfo
    /// </summary>
    private static string MergeConstraints(
        string typeConstraints,
        string msConstraints,
        string inferredConstraints,
        string? customConstraints)
    {
        // The order in which the sources are added decides which one wins for a shared key, not
        // the parameter order. Custom overrides DataAnnotations, which overrides inferred, which
        // overrides type constraints.
        var constraintsSet = new HashSet<string>();

        // 1. Type constraints (always present, lowest priority base)
        AddConstraintsToSet(constraintsSet, typeConstraints);

        // 2. Inferred constraints (basic inference, low priority)
        AddConstraintsToSet(constraintsSet, inferredConstraints);

        // 3. DataAnnotations (can override inferred, higher priority)
        AddConstraintsToSet(constraintsSet, msConstraints);

        // 4. Custom constraints from [ToonDescription] (highest priority, can override everything)
        AddConstraintsToSet(constraintsSet, customConstraints);

        // Sort by importance
        var sortedConstraints = constraintsSet.OrderBy(GetConstraintPriority);
        return string.Join(", ", sortedConstraints);
    }

    /// <summary>
    /// Adds constraints to the set, normalizing formats
    /// </summary>
    private static void AddConstraintsToSet(HashSet<string> set, string? constraints)
    {
        if (string.IsNullOrWhiteSpace(constraints)) return;

        // Constraints are a comma-separated list. An entry that itself contains a comma, such as a
        // regex pattern with {1,3}, is split into separate entries.
        var constraintParts = constraints.Split(',')
            .Select(x => x.Trim())
            .Where(x => !string.IsNullOrEmpty(x));

        foreach (var constraint in constraintParts)
        {
            // Check if constraint already exists (normalize to avoid duplicates)
            var constraintType = constraint.Split(':')[0].Trim();
            
            // Remove existing constraints of same type (but keep the newer one)
            set.RemoveWhere(x => x.Split(':')[0].Trim().Equals(constraintType, StringComparison.OrdinalIgnoreCase));
            
            set.Add(constraint);
        }
    }

    /// <summary>
    /// Gets priority for constraint ordering (lower number = higher priority)
    /// </summary>
    private static int GetConstraintPriority(string constraint)
    {
        var typeStr = constraint.ToLowerInvariant();
        
        // Highest priority: required/nullable
        if (typeStr.StartsWith("required")) return 1;
        if (typeStr.StartsWith("nullable")) return 2;
        
        // Numeric constraints
        if (typeStr.StartsWith("range:")) return 3;
        
        // Length constraints
        if (typeStr.StartsWith("length:")) return 4;
        if (typeStr.StartsWith("max-length:")) return 5;
        if (typeStr.StartsWith("min-length:")) return 6;
        
        // Format constraints
        if (typeStr.Contains("-format")) return 7;
        if (typeStr.StartsWith("pattern:")) return 8;
        
        // Enum constraints
        if (typeStr.StartsWith("enum:")) return 9;
        
        // Other constraints
        return 100;
    }

    /// <summary>
    /// Resolves [#PlaceholderName] in description templates
    /// </summary>
    private static string ResolveDescriptionPlaceholders(
        string template,
        ToonPropertyAccessor prop,
        Type declaringType)
    {
        var result = template;
        
        // [#Description] - from System.ComponentModel.Description attribute
        if (result.Contains("[#Description]"))
        {
            var descAttr = prop.PropertyInfo.GetCustomAttribute<DescriptionAttribute>();
            result = result.Replace("[#Description]", descAttr?.Description ?? "");
        }
        
        // [#DisplayName] - from System.ComponentModel.DisplayName attribute
        if (result.Contains("[#DisplayName]"))
        {
            var displayAttr = prop.PropertyInfo.GetCustomAttribute<DisplayNameAttribute>();
            result = result.Replace("[#DisplayName]", displayAttr?.DisplayName ?? prop.Name);
        }
        
        // [#SmartDescription] - inferred from context
        if (result.Contains("[#SmartDescription]"))
        {
            // For a missing attribute, [#Description] resolves to nothing, while [#DisplayName]
            // falls back to the property name.
            var inferredDesc = GetPropertyDescription(declaringType, prop.Name, prop.PropertyType);
            result = result.Replace("[#SmartDescription]", inferredDesc);
        }
        
        return CleanupPlaceholders(result);
    }

    /// <summary>
    /// Resolves [#PlaceholderName] in purpose templates
    /// </summary>
    private static string ResolvePurposePlaceholders(
        string template,
        ToonPropertyAccessor prop,
        Type declaringType)
    {
        var result = template;
        
        // [#SmartPurpose] - inferred from property name
        if (result.Contains("[#SmartPurpose]"))
        {
            var inferredPurpose = GetPropertyPurpose(declaringType, prop.Name);
            result = result.Replace("[#SmartPurpose]", inferredPurpose);
        }
        
        return CleanupPlaceholders(result);
    }

    /// <summary>
    /// Resolves [#PlaceholderName] in constraint templates
    /// </summary>
    private static string ResolveConstraintPlaceholders(
        string template,
        ToonPropertyAccessor prop)
    {
        var result = template;
        
        // DataAnnotations placeholders
        if (result.Contains("[#Range]"))
        {
            var rangeAttr = prop.PropertyInfo.GetCustomAttribute<RangeAttribute>();
            var rangeValue = rangeAttr != null ? $"range: {rangeAttr.Minimum}-{rangeAttr.Maximum}" : "";
            result = result.Replace("[#Range]", rangeValue);
        }
        
        if (result.Contains("[#Required]"))
        {
            var requiredAttr = prop.PropertyInfo.GetCustomAttribute<RequiredAttribute>();
            result = result.Replace("[#Required]", requiredAttr != null ? "required" : "");
        }
        
        if (result.Contains("[#MaxLength]"))
        {
            var maxLengthAttr = prop.PropertyInfo.GetCustomAttribute<MaxLengthAttribute>();
            var maxLengthValue = maxLengthAttr != null ? $"max-length: {maxLengthAttr.Length}" : "";
            result = result.Replace("[#MaxLength]", maxLengthValue);
        }
        
        if (result.Contains("[#MinLength]"))
        {
            var minLengthAttr = prop.PropertyInfo.GetCustomAttribute<MinLengthAttribute>();
            var minLengthValue = minLengthAttr != null ? $"min-length: {minLengthAttr.Length}" : "";
            result = result.Replace("[#MinLength]", minLengthValue);
        }
        
        if (result.Contains("[#StringLength]"))
        {
            var stringLengthAttr = prop.PropertyInfo.GetCustomAttribute<StringLengthAttribute>();
            var stringLengthValue = "";
            if (stringLengthAttr != null)
            {
                stringLengthValue = stringLengthAttr.MinimumLength > 0
                    ? $"length: {stringLengthAttr.MinimumLength}-{stringLengthAttr.MaximumLength}"
                    : $"max-length: {stringLengthAttr.MaximumLength}";
            }
            result = result.Replace("[#StringLength]", stringLengthValue);
        }
        
        if (result.Contains("[#EmailAddress]"))
        {
            var emailAttr = prop.PropertyInfo.GetCustomAttribute<EmailAddressAttribute>();
            result = result.Replace("[#EmailAddress]", emailAttr != null ? "email-format" : "");
        }
        
        if (result.Contains("[#Phone]"))
        {
            var phoneAttr = prop.PropertyInfo.GetCustomAttribute<PhoneAttribute>();
            result = result.Replace("[#Phone]", phoneAttr != null ? "phone-format" : "");
        }
        
        if (result.Contains("[#Url]"))
        {
            var urlAttr = prop.PropertyInfo.GetCustomAttribute<UrlAttribute>();
            result = result.Replace("[#Url]", urlAttr != null ? "url-format" : "");
        }
        
        if (result.Contains("[#CreditCard]"))
        {
            var creditCardAttr = prop.PropertyInfo.GetCustomAttribute<CreditCardAttribute>();
            result = result.Replace("[#CreditCard]", creditCardAttr != null ? "credit-card-format" : "");
        }
        
        if (result.Contains("[#RegularExpression]"))
        {
            var regexAttr = prop.PropertyInfo.GetCustomAttribute<RegularExpressionAttribute>();
            result = result.Replace("[#RegularExpression]", regexAttr != null ? $"pattern: {regexAttr.Pattern}" : "");
        }
        
        // Smart Type Constraints
        if (result.Contains("[#SmartTypeConstraints]"))
        {
            var typeConstraints = ExtractTypeConstraints(prop.PropertyType);
            result = result.Replace("[#SmartTypeConstraints]", typeConstraints);
        }
        
        // Smart Inference Constraints
        if (result.Contains("[#SmartInferenceConstraints]"))
        {
            var inferredConstraints = GetInferredConstraints(prop.PropertyType, prop.Name);
            result = result.Replace("[#SmartInferenceConstraints]", inferredConstraints);
        }
        
        return CleanupPlaceholders(result);
    }

    /// <summary>
    /// Resolves [#PlaceholderName] in examples templates
    /// </summary>
    private static string ResolveExamplesPlaceholders(
        string template,
        ToonPropertyAccessor prop)
    {
        var result = template;
        
        // [#GeneratedExample] - auto-generate based on property type
        if (result.Contains("[#GeneratedExample]"))
        {
            var example = GenerateExampleValue(prop.PropertyType);
            result = result.Replace("[#GeneratedExample]", example);
        }
        
        return CleanupPlaceholders(result);
    }

    /// <summary>
    /// Cleans up leftover placeholders and extra separators
    /// </summary>
    private static string CleanupPlaceholders(string text)
    {
        // Remove any remaining [#Placeholder] tokens
        text = System.Text.RegularExpressions.Regex.Replace(text, @"\[#\w+\]", "");
        
        // Remove double commas and spaces
        text = System.Text.RegularExpressions.Regex.Replace(text, @",\s*,", ",");
        text = System.Text.RegularExpressions.Regex.Replace(text, @"^,\s*", "");
        text = System.Text.RegularExpressions.Regex.Replace(text, @",\s*$", "");
        text = System.Text.RegularExpressions.Regex.Replace(text, @"\s{2,}", " ");
        
        return text.Trim();
    }

    /// <summary>
    /// Auto-generates example value based on property type
    /// </summary>
    private static string GenerateExampleValue(Type type)
    {
        var typeCode = Type.GetTypeCode(type);
        
        return typeCode switch
        {
            TypeCode.Int32 => "42",
            TypeCode.Int64 => "1000",
            TypeCode.String => "example",
            TypeCode.Boolean => "true",
            TypeCode.DateTime => DateTime.Now.ToString("yyyy-MM-dd"),
            TypeCode.Decimal => "99.99",
            TypeCode.Double => "3.14",
            TypeCode.Single => "2.71",
            TypeCode.Byte => "255",
            _ => "value"
        };
    }

    /// <summary>
    /// Gets inferred constraints based on property name
    /// </summary>
    private static string GetInferredConstraints(Type propertyType, string propertyName)
    {
        var constraints = new List<string>();
        var underlyingType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;

        // String format constraints
        if (underlyingType == typeof(string))
        {
            if (propertyName.Contains("Email", StringComparison.OrdinalIgnoreCase))
                constraints.Add("email-format");
            if (propertyName.Contains("Url", StringComparison.OrdinalIgnoreCase))
                constraints.Add("url-format");
        }

        // Numeric constraints
        if (IsIntegerType(underlyingType))
        {
            if (propertyName.Contains("Age", StringComparison.OrdinalIgnoreCase))
                constraints.Add("range: 0-150");
            if (propertyName.EndsWith("Count", StringComparison.OrdinalIgnoreCase))
                constraints.Add("non-negative");
        }

        return string.Join(", ", constraints);
    }

    #endregion

    #region Public Serialization Methods

    /// <summary>
    /// Serializes the specified value to TOON format using compile-time generic type information.
    /// This overload allows the JIT compiler to specialize the code for value types (structs),
    /// eliminating runtime reflection and boxing overhead.
    /// 
    /// <para><b>Fluent Configuration Examples:</b></para>
    /// <code>
    /// // Simple serialization with defaults
    /// var toon = AcToonSerializer.Serialize(myObject);
    /// 
    /// // Compact format without type hints
    /// var toon = AcToonSerializer.Serialize(myObject, AcToonSerializerOptions.Compact);
    /// 
    /// // Full format with all metadata
    /// var toon = AcToonSerializer.Serialize(myObject, AcToonSerializerOptions.Full);
    /// 
    /// // Data-only format (no @meta, @types)
    /// var toon = AcToonSerializer.Serialize(myObject, AcToonSerializerOptions.DataOnly);
    /// 
    /// // Custom configuration
    /// var options = new AcToonSerializerOptions
    /// {
    ///     UseIndentation = true,
    ///     UseInlineTypeHints = true,
    ///     MaxDepth = 15
    /// };
    /// var toon = AcToonSerializer.Serialize(myObject, options);
    /// </code>
    /// 
    /// <para><b>TOON Format Structure:</b></para>
    /// <code>
    /// @meta {
    ///     version = "1.0"
    ///     format = "toon"
    ///     types = ["Category", "Product"]
    /// }
    /// 
    /// @types {
    ///     Category: "Category Name"
    ///         id: int32 "Primary Key"
    ///         name: string "Category Name"
    ///     Product: "Product description"
    ///         id: int32 "Primary Key"
    ///         name: string "Product Name"
    ///         price: decimal "Unit Price"
    /// }
    /// 
    /// @data {
    ///     Category { id=1  name="Electronics" }
    ///     Product { id=100  name="Laptop"  price=999.99 }
    /// }
    /// </code>
    /// </summary>
    /// <typeparam name="T">The type of the value being serialized. Used for JIT optimization.</typeparam>
    /// <param name="value">The object to serialize. Can be null.</param>
    /// <returns>A TOON-formatted string representation of the object.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string Serialize<T>(T value) => Serialize(value, AcToonSerializerOptions.Default);

    /// <summary>
    /// Serializes the specified value to TOON format with the specified options.
    /// Primitive types are serialized directly without any context overhead for maximum performance.
    /// </summary>
    public static string Serialize<T>(T value, AcToonSerializerOptions options)
    {
        // A null root produces the literal text "null" with no sections, whatever the mode.
        if (value is null) return "null";
        
        var type = value.GetType();
        
        // ⚡ ULTRA FAST PATH: Direct primitive serialization bypasses context overhead
        if (TrySerializePrimitiveDirect(value, type, out var primitiveResult))
            return primitiveResult;
        
        // The context comes from a shared pool and is always returned in the finally block. The
        // result string is therefore taken before Return clears the builder.
        var context = ToonSerializationContextPool.Get(options);
        
        try
        {
            // Pre-scan for circular references (only for complex objects)
            if (options.UseReferenceHandling && !JsonUtilities.IsPrimitiveOrStringFast(type))
            {
                ScanReferences(value, context, 0);
            }
            
            // Serialize based on mode
            switch (options.Mode)
            {
                case ToonSerializationMode.MetaOnly:
                    WriteMetaSectionOnly(type, context);
                    break;
                    
                case ToonSerializationMode.DataOnly:
                    WriteDataSectionOnly(value, type, context);
                    break;
                    
                case ToonSerializationMode.Full:
                default:
                    // Write @meta section
                    WriteMetaSection(type, context);
                    context.WriteLine();
                    
                    // Write @data section
                    WriteDataSection(value, type, context);
                    break;
            }
            
            return context.GetResult();
        }
        finally
        {
            ToonSerializationContextPool.Return(context);
        }
    }

    /// <summary>
    /// Generates TOON metadata schema for the specified type.
    /// This produces only the @meta and @types sections without any data.
    /// 
    /// <para>Example usage:</para>
    /// <code>
    /// var metadata = AcToonSerializer.SerializeTypeMetadata&lt;MyDto&gt;();
    /// </code>
    /// </summary>
    /// <typeparam name="T">The type to generate metadata for.</typeparam>
    /// <returns>A TOON-formatted metadata schema containing only @meta and @types sections.</returns>
    public static string SerializeTypeMetadata<T>() => SerializeTypeMetadata(typeof(T));

    /// <summary>
    /// Generates TOON metadata schema for the specified type.
    /// This produces only the @meta and @types sections without any data.
    /// </summary>
    /// <param name="type">The type to generate metadata for.</param>
    /// <returns>A TOON-formatted metadata schema containing only @meta and @types sections.</returns>
    public static string SerializeTypeMetadata(Type type)
    {
        var context = ToonSerializationContextPool.Get(AcToonSerializerOptions.MetaOnly);
        
        try
        {
            WriteMetaSectionOnly(type, context);
            return context.GetResult();
        }
        finally
        {
            ToonSerializationContextPool.Return(context);
        }
    }

    /// <summary>
    /// Generates TOON metadata schema for the specified types.
    /// Collects all types referenced (directly and indirectly) and generates documentation for each.
    /// </summary>
    /// <param name="types">The types to generate metadata for.</param>
    /// <param name="options">Optional serialization options.</param>
    /// <returns>A TOON-formatted metadata schema containing @meta and @types sections for all types.</returns>
    public static string SerializeMetadata(IEnumerable<Type>? types, AcToonSerializerOptions? options = null)
    {
        var typesList = types?.ToList();
        if (typesList == null || typesList.Count == 0) 
            return string.Empty;

        options ??= AcToonSerializerOptions.MetaOnly;
        var context = ToonSerializationContextPool.Get(options);

        try
        {
            WriteMetaSection(typesList, context);
            return context.GetResult();
        }
        finally
        {
            ToonSerializationContextPool.Return(context);
        }
    }

    /// <summary>
    /// Generates TOON metadata schema for the specified types (params version).
    /// </summary>
    public static string SerializeMetadata(params Type[] types)
    {
        return SerializeMetadata(types, null);
    }

    #endregion

    #region Fast Path Serialization

    /// <summary>
    /// ⚡ ULTRA FAST PATH: Direct primitive serialization without any context overhead.
    /// Returns true if value was successfully serialized, false if type is not primitive.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool TrySerializePrimitiveDirect(object value, Type type, out string result)
    {
        var underlyingType = Nullable.GetUnderlyingType(type) ?? type;
        var typeCode = Type.GetTypeCode(underlyingType);
        
        switch (typeCode)
        {
            case TypeCode.String:
                result = EscapeString((string)value);
                return true;
                
            case TypeCode.Int32:
                result = ((int)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.Int64:
                result = ((long)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.Boolean:
                result = (bool)value ? "true" : "false";
                return true;
                
            case TypeCode.Double:
                var d = (double)value;
                // NaN and infinities have no numeric literal in the output, so they are written as
                // null. G17 gives a round-trippable double, for example 0.1 becomes
                // "0.10000000000000001".
                result = (double.IsNaN(d) || double.IsInfinity(d)) ? "null" : d.ToString("G17", System.Globalization.CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.Decimal:
                result = ((decimal)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.Single:
                var f = (float)value;
                // Single precision needs G9 to round-trip. NaN and infinity become null, as for
                // doubles.
                result = (float.IsNaN(f) || float.IsInfinity(f)) ? "null" : f.ToString("G9", System.Globalization.CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.DateTime:
                // The "O" round-trip format keeps the full fractional seconds and the Kind offset,
                // for example "2000-01-02T03:04:05.0000000Z".
                result = "\"" + ((DateTime)value).ToString("O", System.Globalization.CultureInfo.InvariantCulture) + "\"";
                return true;
                
            case TypeCode.Byte:
                result = ((byte)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.Int16:
                result = ((short)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.UInt16:
                result = ((ushort)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.UInt32:
                result = ((uint)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.UInt64:
                result = ((ulong)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.SByte:
                result = ((sbyte)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                return true;
                
            case TypeCode.Char:
                result = EscapeString(value.ToString()!);
                return true;
                
            default:
                // Check for special types not covered by TypeCode
                if (underlyingType == JsonUtilities.GuidType)
                {
                    result = "\"" + ((Guid)value).ToString("D") + "\"";
                    return true;
                }
                if (underlyingType == JsonUtilities.DateTimeOffsetType)
                {
                    result = "\"" + ((DateTimeOffset)value).ToString("O", System.Globalization.CultureInfo.InvariantCulture) + "\"";
                    return true;
                }
                if (underlyingType == JsonUtilities.TimeSpanType)
                {
                    // The "c" format is invariant, for example "1.02:03:04" for one day, two
                    // hours, three minutes and four seconds.
                    result = "\"" + ((TimeSpan)value).ToString("c", System.Globalization.CultureInfo.InvariantCulture) + "\"";
                    return true;
                }
                if (underlyingType.IsEnum)
                {
                    // ⚡ OPTIMIZED: Inline int conversion instead of Enum.ToString() + int.Parse()
                    var enumInt = Convert.ToInt32(value);
                    result = enumInt.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
                
                result = "";
                return false;
        }
    }

    /// <summary>
    /// Escapes a string value for TOON format.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static string EscapeString(string value)
    {
        // Both null and empty strings become a pair of quotes, so null input is not distinguished
        // from empty here.
        if (string.IsNullOrEmpty(value))
            return "\"\"";
            
        // A first pass checks whether any character needs escaping. Plain strings are then just
        // wrapped in quotes without allocating a builder.
        var needsEscape = false;
        foreach (var c in value)
        {
            if (c is '"' or '\\' or '\n' or '\r' or '\t' || c < 32)
            {
                needsEscape = true;
                break;
            }
        }
        
        if (!needsEscape)
            return "\"" + value + "\"";
            
        var sb = new StringBuilder(value.Length + 8);
        sb.Append('"');
        foreach (var c in value)
        {
            switch (c)
            {
                // For example, the input a"b becomes "a\"b" in the output, including the outer
                // quotes.
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (c < 32) sb.Append($"\\u{(int)c:x4}");
                    else sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
        return sb.ToString();
    }

    #endregion

    #region Reference Scanning and Writing

    private static void ScanReferences(object? value, ToonSerializationContext context, int depth)
    {
        if (value == null || depth > context.MaxDepth) return;
        
        var type = value.GetType();
        
        // ⚡ FAST PATH: Skip primitives entirely
        if (JsonUtilities.IsPrimitiveOrStringFast(type)) return;
        
        // Track reference for non-primitive objects (not for value types)
        if (!context.TrackForScanning(value)) return;
        
        // ⚡ FAST PATH: Check IDictionary FIRST (more specific than IEnumerable)
        if (value is IDictionary dict)
        {
            foreach (DictionaryEntry entry in dict)
            {
                // Both keys and values are scanned, so objects used as keys also take part in
                // reference labelling.
                if (entry.Key != null) ScanReferences(entry.Key, context, depth + 1);
                if (entry.Value != null) ScanReferences(entry.Value, context, depth + 1);
            }
            return;
        }
        
        // Handle collections (IEnumerable but not string - already handled above)
        if (value is IEnumerable enumerable && type != JsonUtilities.StringType)
        {
            // Collection items are scanned at depth + 1, the same depth WriteArray uses. This
            // keeps the scan and the write limits in step.
            foreach (var item in enumerable)
            {
                if (item != null) ScanReferences(item, context, depth + 1);
            }
            return;
        }
        
        // Handle object properties
        var metadata = GetTypeMetadata(type);
        foreach (var prop in metadata.Properties)
        {
            var propValue = prop.GetValue(value);
            if (propValue != null) ScanReferences(propValue, context, depth + 1);
        }
    }

    #endregion

    #region Type Metadata

    /// <summary>
    /// Global type metadata cache.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, ToonTypeMetadata> TypeMetadataCache = new();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static ToonTypeMetadata GetTypeMetadata(Type type)
        => TypeMetadataCache.GetOrAdd(type, static t => new ToonTypeMetadata(t));

    #endregion

    #region Section Writing Methods

    private static void WriteDataSectionOnly(object value, Type type, ToonSerializationContext context)
    {
        // For DataOnly mode, just write the data without @meta or @types sections
        WriteDataSection(value, type, context);
    }

    /// <summary>
    /// Writes the @data section with the serialized object data.
    /// </summary>
    private static void WriteDataSection(object value, Type type, ToonSerializationContext context)
    {
        context.WriteLine("@data {");
        context.CurrentIndentLevel++;
        
        WriteValue(value, type, context, 0);
        
        context.CurrentIndentLevel--;
        context.WriteLine("}");
    }

    #endregion

    #region Value Writing Methods

    private static void WriteValue(object? value, Type type, ToonSerializationContext context, int depth)
    {
        if (value == null)
        {
            context.Write("null");
            return;
        }
        
        // ⚡ FAST PATH: Direct primitive serialization
        if (TryWritePrimitive(value, type, context))
            return;
        
        // The depth limit is checked after primitives, so scalar values at the maximum depth are
        // still written. Only nested objects, collections and dictionaries beyond the limit become
        // "null".
        if (depth > context.MaxDepth)
        {
            context.Write("null");
            return;
        }
        
        // Handle reference tracking - check existing refs BEFORE creating new ones
        if (context.UseReferenceHandling && context.TryGetExistingRef(value, out var existingRefId))
        {
            context.Write($"@ref:{existingRefId}");
            return;
        }
        
        // Handle dictionaries first (they're also IEnumerable)
        if (value is IDictionary dictionary)
        {
            WriteDictionary(dictionary, context, depth);
            return;
        }
        
        // Handle collections
        if (value is IEnumerable enumerable && type != JsonUtilities.StringType)
        {
            WriteArray(enumerable, type, context, depth);
            return;
        }
        
        // Write complex object
        WriteObject(value, type, context, depth);
    }

    /// <summary>
    /// ⚡ ULTRA FAST PATH: Try to write primitive value.
    /// Returns true if value was written, false if not a primitive.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool TryWritePrimitive(object value, Type type, ToonSerializationContext context)
    {
        var underlyingType = Nullable.GetUnderlyingType(type) ?? type;
        var typeCode = Type.GetTypeCode(underlyingType);
        
        string? str, typeHint = null;
        
        switch (typeCode)
        {
            case TypeCode.String:
                var stringValue = (string)value;
                // Check for multiline string
                if (context.Options.UseMultiLineStrings && stringValue.Length > context.Options.MultiLineStringThreshold)
                {
                    // Multi-line strings are written in triple quotes and return early, so they
                    // never get an inline type hint, even when hints are enabled.
                    context.Write(FormatMultiLineString(stringValue, context));
                    return true;
                }
                str = EscapeString(stringValue);
                typeHint = "string";
                break;
                
            case TypeCode.Int32:
                str = ((int)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                typeHint = "int32";
                break;
                
            case TypeCode.Int64:
                str = ((long)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                typeHint = "int64";
                break;
                
            case TypeCode.Boolean:
                str = (bool)value ? "true" : "false";
                typeHint = "bool";
                break;
                
            case TypeCode.Double:
                var doubleValue = (double)value;
                if (double.IsNaN(doubleValue) || double.IsInfinity(doubleValue))
                {
                    // The type hint stays null on this path, so a NaN or infinite value is written
                    // as a bare null with no hint.
                    str = "null";
                }
                else
                {
                    str = doubleValue.ToString("G17", System.Globalization.CultureInfo.InvariantCulture);
                    typeHint = "float64";
                }
                break;
                
            case TypeCode.Decimal:
                str = ((decimal)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                typeHint = "decimal";
                break;
                
            case TypeCode.Single:
                var floatValue = (float)value;
                if (float.IsNaN(floatValue) || float.IsInfinity(floatValue))
                {
                    str = "null";
                }
                else
                {
                    str = floatValue.ToString("G9", System.Globalization.CultureInfo.InvariantCulture);
                    typeHint = "float32";
                }
                break;
                
            case TypeCode.DateTime:
                str = "\"" + ((DateTime)value).ToString("O", System.Globalization.CultureInfo.InvariantCulture) + "\"";
                typeHint = "datetime";
                break;
                
            case TypeCode.Byte:
                str = ((byte)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                typeHint = "byte";
                break;
                
            case TypeCode.Int16:
                str = ((short)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                typeHint = "int16";
                break;
                
            case TypeCode.UInt16:
                str = ((ushort)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                typeHint = "uint16";
                break;
                
            case TypeCode.UInt32:
                str = ((uint)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                typeHint = "uint32";
                break;
                
            case TypeCode.UInt64:
                str = ((ulong)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                typeHint = "uint64";
                break;
                
            case TypeCode.SByte:
                str = ((sbyte)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                typeHint = "sbyte";
                break;
                
            case TypeCode.Char:
                str = EscapeString(value.ToString()!);
                typeHint = "char";
                break;
                
            default:
                // Check special types
                if (underlyingType == JsonUtilities.GuidType)
                {
                    str = "\"" + ((Guid)value).ToString("D") + "\"";
                    typeHint = "guid";
                    break;
                }
                if (underlyingType == JsonUtilities.DateTimeOffsetType)
                {
                    str = "\"" + ((DateTimeOffset)value).ToString("O", System.Globalization.CultureInfo.InvariantCulture) + "\"";
                    typeHint = "datetimeoffset";
                    break;
                }
                if (underlyingType == JsonUtilities.TimeSpanType)
                {
                    str = "\"" + ((TimeSpan)value).ToString("c", System.Globalization.CultureInfo.InvariantCulture) + "\"";
                    typeHint = "timespan";
                    break;
                }
                if (underlyingType.IsEnum)
                {
                    // Convert to the enum's underlying numeric type
                    var enumUnderlyingType = Enum.GetUnderlyingType(underlyingType);
                    // Converting to the enum's own underlying type keeps large unsigned values
                    // intact, for example ulong values above int.MaxValue.
                    var enumValue = Convert.ChangeType(value, enumUnderlyingType);
                    str = Convert.ToString(enumValue, System.Globalization.CultureInfo.InvariantCulture);
                    typeHint = "enum";
                    break;
                }
                
                // Not a primitive - let caller handle it
                return false;
        }
        
        // Every branch that breaks out of the switch has set str. Only the non-primitive path
        // returns before reaching this point.
        context.Write(str!);
        if (context.Options.UseInlineTypeHints && typeHint != null)
        {
            // With hints enabled, a value is followed by its hint in angle brackets, for example
            // 42 <int32> or "x" <string>.
            context.Write(" <" + typeHint + ">");
        }
        return true;
    }

    /// <summary>
    /// Writes a complex object's properties in TOON format.
    /// Objects are written as: { property=value property=value }
    /// </summary>
    private static void WriteObject(object value, Type type, ToonSerializationContext context, int depth)
    {
        var metadata = GetTypeMetadata(type);
        
        // Handle reference tracking - mark as written before writing properties
        int refId;
        // Only objects seen more than once during the pre-scan get an "@N " label, and only on
        // their first write. The id is recorded before the properties are written, so a cycle back
        // to this object finds it in the written map and emits "@ref:N" instead of recursing.
        if (context.UseReferenceHandling && context.ShouldWriteRef(value, out refId))
        {
            context.Write($"@{refId} ");
            context.MarkAsWritten(value, refId);
        }
        
        // Write type name (optional)
        if (context.Options.WriteTypeNames)
        {
            context.Write(metadata.ShortTypeName);
        }
        
        context.WriteLine(" {");
        context.CurrentIndentLevel++;
        
        var nextDepth = depth + 1;
        
        foreach (var prop in metadata.Properties)
        {
            // Values are read through the compiled getter in declaration order. That is the order
            // reflection returns the public properties.
            var propValue = prop.GetValue(value);
            
            // Skip default values if configured
            if (context.Options.OmitDefaultValues && prop.IsDefaultValue(propValue))
            {
                continue;
            }
            
            context.WriteIndent();
            context.Write(prop.Name);
            if (context.Options.UseIndentation)
            {
                context.Write(" = ");
            }
            else
            {
                context.Write('=');
            }
            
            // Null properties are written directly as "null" without going through WriteValue.
            if (propValue == null)
            {
                context.WriteLine("null");
            }
            else
            {
                WriteValue(propValue, propValue.GetType(), context, nextDepth);
                context.WriteLine();
            }
        }
        
        context.CurrentIndentLevel--;
        context.WriteIndent();
        context.Write("}");
    }

    private static void WriteArray(IEnumerable enumerable, Type type, ToonSerializationContext context, int depth)
    {
        // When the element type cannot be determined from the static type, it falls back to
        // object. The count header then shows "object[]".
        var elementType = JsonUtilities.GetCollectionElementType(in type) ?? typeof(object);
        var count = 0;
        
        // Try to get count efficiently
        if (enumerable is ICollection collection)
        {
            count = collection.Count;
        }
        else
        {
            // Sequences that are not ICollection are enumerated once here to count them, and again
            // below to write them. A sequence that cannot be enumerated twice, or that changes
            // between passes, gives a count that does not match the items.
            foreach (var _ in enumerable) count++;
        }
        
        if (context.Options.ShowCollectionCount)
        {
            var elementTypeName = GetTypeDisplayName(elementType);
            context.Write($"<{elementTypeName}[]> (count: {count}) ");
        }
        
        context.WriteLine("[");
        context.CurrentIndentLevel++;
        
        var nextDepth = depth + 1;
        
        foreach (var item in enumerable)
        {
            context.WriteIndent();
            // Each item is written using its runtime type, so items that derive from the element
            // type get their own properties and type hints. Null items fall back to the element
            // type and are written as "null".
            WriteValue(item, item?.GetType() ?? elementType, context, nextDepth);
            context.WriteLine();
        }
        
        context.CurrentIndentLevel--;
        context.WriteIndent();
        context.Write("]");
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Gets a display name for a type suitable for use in TOON format type hints.
    /// Falls back to the lowercase type name for non-primitive types.
    /// </summary>
    private static string GetTypeDisplayName(Type type)
    {
        var typeCode = Type.GetTypeCode(type);
        return typeCode switch
        {
            TypeCode.Int32 => "int32",
            TypeCode.Int64 => "int64",
            TypeCode.Double => "float64",
            TypeCode.Single => "float32",
            TypeCode.Decimal => "decimal",
            TypeCode.Boolean => "bool",
            TypeCode.String => "string",
            TypeCode.DateTime => "datetime",
            TypeCode.Byte => "byte",
            TypeCode.Int16 => "int16",
            TypeCode.UInt16 => "uint16",
            TypeCode.UInt32 => "uint32",
            TypeCode.UInt64 => "uint64",
            TypeCode.SByte => "sbyte",
            TypeCode.Char => "char",
            _ => type.Name.ToLowerInvariant()
        };
    }

    /// <summary>
    /// Formats a string as a multiline string with triple quotes, indented to match the current context.
    /// Uses triple-quoted strings ("""...""") for better readability of long texts.
    /// </summary>
    private static string FormatMultiLineString(string value, ToonSerializationContext context)
    {
        var sb = new StringBuilder();
        sb.Append("\"\"\"");
        
        if (context.Options.UseIndentation)
        {
            sb.AppendLine();
            
            // Split into lines and indent each one
            var lines = value.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            foreach (var line in lines)
            {
                // Indent for the content
                for (int i = 0; i <= context.CurrentIndentLevel; i++)
                {
                    sb.Append(context.Options.IndentString);
                }
                sb.AppendLine(line);
            }
            
            // Indent for the closing quotes
            for (int i = 0; i < context.CurrentIndentLevel; i++)
            {
                sb.Append(context.Options.IndentString);
            }
            sb.Append("\"\"\"");
        }
        else
        {
            // Without indentation, the raw text is placed between the triple quotes unchanged,
            // with the line breaks kept as they are.
            sb.Append(value);
            sb.Append("\"\"\"");
        }
        
        return sb.ToString();
    }

    /// <summary>
    /// Writes a dictionary in TOON format.
    /// Dictionaries are written as: { key => value key => value }
    /// </summary>
    private static void WriteDictionary(IDictionary dictionary, ToonSerializationContext context, int depth)
    {
        if (context.Options.ShowCollectionCount)
        {
            // Get key and value types
            var dictType = dictionary.GetType();
            var typeDisplayName = GetDictionaryTypeDisplayName(dictType);
            context.Write($"<{typeDisplayName}> (count: {dictionary.Count}) ");
        }
        
        context.WriteLine("{");
        context.CurrentIndentLevel++;
        
        var nextDepth = depth + 1;
        
        foreach (DictionaryEntry entry in dictionary)
        {
            context.WriteIndent();
            
            // Write key
            var keyType = entry.Key?.GetType() ?? typeof(object);
            // Keys go through the same WriteValue path as values, so string keys are quoted and
            // complex keys are written as nested objects.
            WriteValue(entry.Key, keyType, context, nextDepth);
            
            context.Write(" => ");
            
            // Write value
            var valueType = entry.Value?.GetType() ?? typeof(object);
            WriteValue(entry.Value, valueType, context, nextDepth);
            
            context.WriteLine();
        }
        
        context.CurrentIndentLevel--;
        context.WriteIndent();
        context.Write("}");
    }

    /// <summary>
    /// Gets a display name for a dictionary type in TOON format.
    /// </summary>
    private static string GetDictionaryTypeDisplayName(Type dictType)
    {
        if (JsonUtilities.IsDictionaryType(in dictType, out var keyType, out var valueType))
        {
            var keyName = GetSimpleTypeName(keyType);
            var valueName = GetSimpleTypeName(valueType);
            // This name is used only in the count header, with C#-style names, for example
            // "Dictionary<string, int?>".
            return $"Dictionary<{keyName}, {valueName}>";
        }
        return "dict";
    }

    /// <summary>
    /// Gets a simple type name without namespace for display purposes.
    /// </summary>
    private static string GetSimpleTypeName(Type? type)
    {
        if (type == null) return "object";
        
        var underlyingType = Nullable.GetUnderlyingType(type);
        var isNullable = underlyingType != null;
        var actualType = underlyingType ?? type;
        
        var typeCode = Type.GetTypeCode(actualType);
        var typeName = typeCode switch
        {
            TypeCode.Int32 => "int",
            TypeCode.Int64 => "long",
            TypeCode.Double => "double",
            TypeCode.Decimal => "decimal",
            TypeCode.Single => "float",
            TypeCode.Boolean => "bool",
            TypeCode.String => "string",
            TypeCode.DateTime => "DateTime",
            TypeCode.Byte => "byte",
            TypeCode.Int16 => "short",
            TypeCode.UInt16 => "ushort",
            TypeCode.UInt32 => "uint",
            TypeCode.UInt64 => "ulong",
            TypeCode.SByte => "sbyte",
            TypeCode.Char => "char",
            _ => actualType.Name
        };
        
        return isNullable ? typeName + "?" : typeName;
    }

    /// <summary>
    /// Writes only the @meta section without the @data section
    /// </summary>
    private static void WriteMetaSectionOnly(Type type, ToonSerializationContext context)
    {
        WriteMetaSection(type, context);
    }

    /// <summary>
    /// Writes the @meta and @types sections for a root type.
    /// Collects all types referenced by the root type and documents them.
    /// </summary>
    private static void WriteMetaSection(Type type, ToonSerializationContext context)
    {
        // With UseMeta off, nothing at all is written, not even the @types section.
        if (!context.Options.UseMeta)
            return;

        // Collect all types referenced by the root type
        var typesToDocument = new HashSet<Type>();
        CollectTypes(type, typesToDocument);

        WriteMetaSectionCore(typesToDocument, context);
    }

    /// <summary>
    /// Writes the @meta and @types sections for multiple root types.
    /// </summary>
    private static void WriteMetaSection(IEnumerable<Type> types, ToonSerializationContext context)
    {
        if (!context.Options.UseMeta)
            return;

        var typesToDocument = new HashSet<Type>();
        foreach (var type in types)
        {
            CollectTypes(type, typesToDocument);
        }

        WriteMetaSectionCore(typesToDocument, context);
    }

    /// <summary>
    /// Core method for writing @meta and @types sections.
    /// </summary>
    private static void WriteMetaSectionCore(HashSet<Type> typesToDocument, ToonSerializationContext context)
    {
        // Write @meta section
        context.WriteLine("@meta {");
        context.CurrentIndentLevel++;
        
        context.WriteProperty("version", $"\"{FormatVersion}\"");
        context.WriteProperty("format", "\"toon\"");

        // Write types array
        context.WriteIndent();
        context.Write("types");
        if (context.Options.UseIndentation)
        {
            context.Write(" = ");
        }
        else
        {
            context.Write('=');
        }
        context.Write("[");
        var firstType = true;
        // Type names come out in HashSet enumeration order. That follows insertion order only
        // while no types have been removed, so the listed order is not a guaranteed contract.
        foreach (var t in typesToDocument)
        {
            if (!firstType) context.Write(", ");
            context.Write($"\"{t.Name}\"");
            firstType = false;
        }
        context.WriteLine("]");
        
        context.CurrentIndentLevel--;
        context.WriteLine("}");
        if (context.Options.UseIndentation)
        {
            context.WriteLine();
        }

        // Write @types section with full type documentation
        context.WriteLine("@types {");
        context.CurrentIndentLevel++;
        
        foreach (var t in typesToDocument)
        {
            WriteTypeDefinition(t, context);
        }
        
        context.CurrentIndentLevel--;
        context.WriteLine("}");
    }

    /// <summary>
    /// Recursively collects all types referenced by a type.
    /// </summary>
    private static void CollectTypes(Type type, HashSet<Type> types)
    {
        // Primitives and strings are never documented, so they never appear in the types list.
        if (JsonUtilities.IsPrimitiveOrStringFast(type))
            return;

        var underlyingType = Nullable.GetUnderlyingType(type) ?? type;

        // Avoid infinite recursion
        if (!types.Add(underlyingType))
            return;

        // Collection element types
        var elementType = JsonUtilities.GetCollectionElementType(in underlyingType);
        if (elementType != null)
        {
            // For a collection only the element type is followed. Properties of the collection
            // class itself, such as Count, are not collected.
            CollectTypes(elementType, types);
            return;
        }

        // Dictionary types
        if (JsonUtilities.IsDictionaryType(in underlyingType, out var keyType, out var valueTypeDict))
        {
            // Both the key type and the value type of a dictionary are documented when they are
            // complex.
            if (keyType != null) CollectTypes(keyType, types);
            if (valueTypeDict != null) CollectTypes(valueTypeDict, types);
            return;
        }

        // Complex object properties
        var metadata = GetTypeMetadata(underlyingType);
        foreach (var prop in metadata.Properties)
        {
            CollectTypes(prop.PropertyType, types);
        }
    }

    /// <summary>
    /// Writes a type definition in the @types section.
    /// </summary>
    private static void WriteTypeDefinition(Type type, ToonSerializationContext context)
    {

        // Special handling for enum types
        if (type.IsEnum)
        {
            WriteEnumTypeDefinition(type, context);
            return;
        }

        var metadata = GetTypeMetadata(type);

        // Type declaration with description
        var typeDescription = GetFinalTypeDescription(type, metadata);
        context.WriteIndentedLine($"{type.Name}: \"{typeDescription}\"");

        // Enhanced Metadata (table-name, purpose)
        if (context.Options.UseEnhancedMetadata)
        {
            context.CurrentIndentLevel++;
            
            // table-name
            var tableName = DetectTableName(type, metadata.CustomDescription);
            if (!string.IsNullOrEmpty(tableName))
            {
                context.WriteIndentedLine($"table-name: \"{tableName}\"");
            }
            
            // purpose
            var purpose = GetFinalTypePurpose(type, metadata);
            if (!string.IsNullOrEmpty(purpose))
            {
                context.WriteIndentedLine($"purpose: \"{purpose}\"");
            }
            
            context.CurrentIndentLevel--;
        }

        // Properties
        if (metadata.Properties.Length == 0) return;

        context.CurrentIndentLevel++;
        
        foreach (var prop in metadata.Properties)
        {
            // All five metadata lookups run for every property, even in the legacy one-line format
            // where only the description and the relationship hint are used.
            var descAttr = GetFinalPropertyDescription(prop, type);
            var purposeAttr = GetFinalPropertyPurpose(prop, type);
            var constraintAttr = GetFinalPropertyConstraints(prop, type);
            var exampleAttr = GetFinalPropertyExamples(prop);
            var relMetadata = DetectRelationshipMetadata(prop.PropertyInfo, prop.CustomDescription);
            var typeDisplayName = prop.TypeDisplayName;
            
            if (context.Options.UseEnhancedMetadata)
            {
                // Multi-line enhanced format
                context.WriteIndentedLine($"{prop.Name}: {typeDisplayName}");
                context.CurrentIndentLevel++;
                
                // Description (always present)
                context.WriteIndentedLine($"description: \"{descAttr}\"");
                
                // Purpose (optional, present if defined)
                if (!string.IsNullOrEmpty(purposeAttr))
                    context.WriteIndentedLine($"purpose: \"{purposeAttr}\"");
                
                // Constraints (optional, present if any constraints exist)
                if (!string.IsNullOrEmpty(constraintAttr))
                    context.WriteIndentedLine($"constraints: \"{constraintAttr}\"");
                
                // Examples (optional, present if provided)
                if (!string.IsNullOrEmpty(exampleAttr))
                    context.WriteIndentedLine($"examples: \"{exampleAttr}\"");
                
                // Relationship metadata (optional)
                if (relMetadata.IsPrimaryKey)
                    context.WriteIndentedLine($"primary-key: true");
                
                if (!string.IsNullOrEmpty(relMetadata.ForeignKeyNavigationProperty))
                    context.WriteIndentedLine($"foreign-key: \"{relMetadata.ForeignKeyNavigationProperty}\"");
                
                if (relMetadata.NavigationType.HasValue)
                {
                    var navValue = relMetadata.NavigationType.Value.ToString();
                    // PascalCase enum names become kebab case, for example ManyToOne becomes
                    // "many-to-one".
                    var navKebab = string.Concat(navValue.Select((c, i) => 
                        i > 0 && char.IsUpper(c) ? "-" + char.ToLower(c) : char.ToLower(c).ToString()));
                    context.WriteIndentedLine($"navigation: \"{navKebab}\"");
                }
                
                if (!string.IsNullOrEmpty(relMetadata.InverseProperty))
                    context.WriteIndentedLine($"inverse-property: \"{relMetadata.InverseProperty}\"");
                
                context.CurrentIndentLevel--;
            }
            else
            {
                // Legacy one-line format (backward compatibility)
                var relationHint = GetRelationshipHint(relMetadata);
                // In the legacy format, relationship information is appended in parentheses, for
                // example "Order id (primary-key)".
                var descText = string.IsNullOrEmpty(relationHint) ? descAttr : $"{descAttr} ({relationHint})";
                context.WriteIndentedLine($"{prop.Name}: {typeDisplayName} \"{descText}\"");
            }
        }
        
        context.CurrentIndentLevel--;
        
        if (context.Options.UseIndentation)
        {
            context.WriteLine();
        }
    }

    /// <summary>
    /// Writes an enum type definition with integer values and descriptions.
    /// </summary>
    private static void WriteEnumTypeDefinition(Type enumType, ToonSerializationContext context)
    {
        var customTypeDesc = enumType.GetCustomAttribute<ToonDescriptionAttribute>();

        // Get enum description (from attributes or auto-generate)
        var enumDescription = GetFinalEnumDescription(enumType, customTypeDesc);

        // Type declaration
        context.WriteIndentedLine($"{enumType.Name}: enum");

        // Enhanced Metadata for Enum
        if (context.Options.UseEnhancedMetadata)
        {
            context.CurrentIndentLevel++;
            
            if (!string.IsNullOrEmpty(enumDescription))
            {
                context.WriteIndentedLine($"description: \"{enumDescription}\"");
            }
            
            var purpose = customTypeDesc?.Purpose;
            if (!string.IsNullOrEmpty(purpose))
            {
                context.WriteIndentedLine($"purpose: \"{purpose}\"");
            }
            
            // Underlying type
            var underlyingType = Enum.GetUnderlyingType(enumType);
            var underlyingTypeName = Type.GetTypeCode(underlyingType) switch
            {
                TypeCode.Byte => "byte",
                TypeCode.SByte => "sbyte",
                TypeCode.Int16 => "int16",
                TypeCode.UInt16 => "uint16",
                TypeCode.Int32 => "int32",
                TypeCode.UInt32 => "uint32",
                TypeCode.Int64 => "int64",
                TypeCode.UInt64 => "uint64",
                _ => underlyingType.Name.ToLower()
            };
            context.WriteIndentedLine($"underlying-type: \"{underlyingTypeName}\"");
            
            // Default value (first enum value)
            var enumValues = Enum.GetValues(enumType);
            // Enum.GetValues sorts by unsigned magnitude, so the "default" is the smallest value,
            // not necessarily the first declared member or zero.
            if (enumValues.Length > 0)
            {
                var firstValue = enumValues.GetValue(0);
                var convertedValue = Convert.ChangeType(firstValue, underlyingType);
                context.WriteIndentedLine($"default-value: {convertedValue}");
            }
            
            // Values
            context.WriteIndentedLine("values:");
            context.CurrentIndentLevel++;
            
            var enumNames = Enum.GetNames(enumType);
            foreach (var enumName in enumNames)
            {
                var fieldInfo = enumType.GetField(enumName);
                var enumValue = fieldInfo?.GetValue(null);
                // A value is printed in the enum's underlying type, so a byte-based enum writes
                // plain numbers like 3 rather than the member name.
                var convertedEnumValue = Convert.ChangeType(enumValue, underlyingType);
                
                // Check for ToonDescription on individual enum values
                var valueDescAttr = fieldInfo?.GetCustomAttribute<ToonDescriptionAttribute>();
                var valueDescription = valueDescAttr?.Description;
                
                // Unquoted keys for a cleaner YAML-like format
                var separator = context.Options.UseIndentation ? " = " : "=";
                
                if (!string.IsNullOrEmpty(valueDescription))
                {
                    context.WriteIndentedLine($"{enumName}{separator}{convertedEnumValue}");
                    context.CurrentIndentLevel++;
                    context.WriteIndentedLine($"description: \"{valueDescription}\"");
                    context.CurrentIndentLevel--;
                }
                else
                {
                    context.WriteIndentedLine($"{enumName}{separator}{convertedEnumValue}");
                }
            }
            // Two levels are left here because both the "values:" block and the enhanced-metadata
            // block increased the indent.
            context.CurrentIndentLevel--;  // Exit "values:" level
            context.CurrentIndentLevel--;  // Exit enhanced metadata level
        }
        else
        {
            // Legacy enum format
            var enumNames = Enum.GetNames(enumType);
            var underlyingType = Enum.GetUnderlyingType(enumType);
            context.CurrentIndentLevel++;
            var valueSeparator = context.Options.UseIndentation ? " = " : "=";
            foreach (var enumName in enumNames)
            {
                var fieldInfo = enumType.GetField(enumName);
                var enumValue = fieldInfo?.GetValue(null);
                var convertedValue = Convert.ChangeType(enumValue, underlyingType);
                context.WriteIndentedLine($"{enumName}{valueSeparator}{convertedValue}");
            }
            context.CurrentIndentLevel--;
        }

        if (context.Options.UseIndentation)
        {
            context.WriteLine();
        }
    }

    /// <summary>
    /// Gets the final enum description, auto-generating if needed.
    /// </summary>
    private static string GetFinalEnumDescription(Type enumType, ToonDescriptionAttribute? customDescription)
    {
        // Priority: Custom > Attribute > Auto-generate
        if (!string.IsNullOrWhiteSpace(customDescription?.Description))
        {
            return customDescription.Description;
        }

        var descAttr = enumType.GetCustomAttribute<DescriptionAttribute>();
        if (descAttr != null && !string.IsNullOrWhiteSpace(descAttr.Description))
        {
            return descAttr.Description;
        }

        // Auto-generate fallback for enums
        return $"Enum type with values: {string.Join(", ", Enum.GetNames(enumType))}";
    }

    /// <summary>
    /// Gets the overall type description for @types section.
    /// </summary>
    private static string GetTypeDescription(Type type)
    {
        if (type.IsEnum)
        {
            return $"Enum type with values: {string.Join(", ", Enum.GetNames(type))}";
        }

        var metadata = GetTypeMetadata(type);
        
        if (metadata.IsCollection)
            return $"Collection of {metadata.ElementType?.Name ?? "items"}";
            
        if (metadata.IsDictionary)
            return "Dictionary mapping keys to values";

        return $"Object of type {type.Name}";
    }

    /// <summary>
    /// Gets the smart description for a property based on declaring type context.
    /// </summary>
    private static string GetPropertyDescription(Type declaringType, string propertyName, Type propertyType)
    {
        var isNullable = Nullable.GetUnderlyingType(propertyType) != null || !propertyType.IsValueType;
        var actualType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;

        // Context-aware descriptions
        if (propertyName.Equals("Id", StringComparison.OrdinalIgnoreCase))
            return $"Unique identifier for {declaringType.Name}";

        if (propertyName.Equals("Name", StringComparison.OrdinalIgnoreCase))
            return $"Name of the {declaringType.Name}";

        if (propertyName.Contains("Email", StringComparison.OrdinalIgnoreCase))
            return "Email address";

        if (propertyName.Contains("Phone", StringComparison.OrdinalIgnoreCase))
            return "Phone number";

        if (propertyName.Contains("Address", StringComparison.OrdinalIgnoreCase))
            return "Physical or mailing address";

        // This matches any property whose name contains "Date", and also any DateTime property
        // whatever its name.
        if (propertyName.Contains("Date", StringComparison.OrdinalIgnoreCase) || actualType == typeof(DateTime))
            return $"Date/time value for {propertyName}";

        // The prefix is cut by length, so "IsActive" gives "Boolean flag indicating Active".
        if (propertyName.StartsWith("Is", StringComparison.OrdinalIgnoreCase) && actualType == typeof(bool))
            return $"Boolean flag indicating {propertyName.Substring(2)}";

        if (propertyName.StartsWith("Has", StringComparison.OrdinalIgnoreCase) && actualType == typeof(bool))
            return $"Boolean flag indicating possession of {propertyName.Substring(3)}";

        // Every occurrence of "Count" is removed from the name, for example "ItemCount" gives
        // "Count of Item".
        if (propertyName.EndsWith("Count", StringComparison.OrdinalIgnoreCase) && IsIntegerType(actualType))
            return $"Count of {propertyName.Replace("Count", "")}";

        // Collection descriptions
        if (JsonUtilities.GetCollectionElementType(in propertyType) != null)
            return $"Collection of {JsonUtilities.GetCollectionElementType(in propertyType)?.Name ?? "items"} for {declaringType.Name}";

        // Dictionary descriptions
        if (JsonUtilities.IsDictionaryType(in propertyType, out var keyType, out var valueType))
            return $"Dictionary mapping for {propertyName} in {declaringType.Name}";

        // Fallback to generic description
        return $"Property {propertyName} of type {actualType.Name}{(isNullable ? " (nullable)" : "")}";
    }

    /// <summary>
    /// Gets constraint information for a property.
    /// </summary>
    private static string GetPropertyConstraints(Type propertyType, string propertyName)
    {
        var constraints = new List<string>();

        // Nullability
        var isNullable = Nullable.GetUnderlyingType(propertyType) != null || !propertyType.IsValueType;
        if (isNullable)
            constraints.Add("nullable");
        else
            constraints.Add("required");

        // Type-specific constraints
        var actualType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
        
        if (actualType == typeof(string))
        {
            if (propertyName.Contains("Email", StringComparison.OrdinalIgnoreCase))
                constraints.Add("email-format");
            if (propertyName.Contains("Url", StringComparison.OrdinalIgnoreCase))
                constraints.Add("url-format");
        }

        if (IsIntegerType(actualType))
        {
            if (propertyName.Contains("Age", StringComparison.OrdinalIgnoreCase))
                constraints.Add("range: 0-150");
            else if (propertyName.EndsWith("Count", StringComparison.OrdinalIgnoreCase))
                constraints.Add("non-negative");
        }

        return constraints.Count > 0 ? string.Join(", ", constraints) : "";
    }

    /// <summary>
    /// Gets purpose hint for a property.
    /// </summary>
    private static string GetPropertyPurpose(Type declaringType, string propertyName)
    {
        if (propertyName.Equals("Id", StringComparison.OrdinalIgnoreCase))
            return "Primary key / unique identification";
        
        if (propertyName.Contains("CreatedAt", StringComparison.OrdinalIgnoreCase))
            return "Timestamp when entity was created";
            
        if (propertyName.Contains("UpdatedAt", StringComparison.OrdinalIgnoreCase) || propertyName.Contains("ModifiedAt", StringComparison.OrdinalIgnoreCase))
            return "Timestamp of last update";
            
        if (propertyName.Contains("DeletedAt", StringComparison.OrdinalIgnoreCase))
            return "Soft delete timestamp";
            
        if (propertyName.StartsWith("Is", StringComparison.OrdinalIgnoreCase))
            return "Status flag";

        if (propertyName.Contains("Version", StringComparison.OrdinalIgnoreCase))
            return "Version tracking / concurrency control";

        return "";
    }

    /// <summary>
    /// Checks if a type is an integer type.
    /// </summary>
    private static bool IsIntegerType(Type type)
    {
        var typeCode = Type.GetTypeCode(type);
        return typeCode is TypeCode.Byte or TypeCode.SByte 
                        or TypeCode.UInt16 or TypeCode.Int16 
                        or TypeCode.UInt32 or TypeCode.Int32 
                        or TypeCode.UInt64 or TypeCode.Int64;
    }

    #region Priority-Based Metadata Resolution

    /// <summary>
    /// Gets the final property description using priority resolution:
    /// 1. ToonDescription (highest priority)
    /// 2. ComponentModel.Description attribute
    /// 3. Auto-inferred description (fallback)
    /// </summary>
    private static string GetFinalPropertyDescription(ToonPropertyAccessor prop, Type declaringType)
    {
        // Priority 1: ToonDescription
        var customDesc = prop.CustomDescription?.Description;
        if (!string.IsNullOrWhiteSpace(customDesc))
        {
            // Check for placeholder resolution
            if (customDesc.Contains("[#"))
            {
                return ResolveDescriptionPlaceholders(customDesc, prop, declaringType);
            }
            return customDesc;
        }

        // Priority 2: ComponentModel.Description attribute
        var descAttr = prop.PropertyInfo.GetCustomAttribute<DescriptionAttribute>();
        if (descAttr != null && !string.IsNullOrWhiteSpace(descAttr.Description))
            return descAttr.Description;

        // Priority 3: Auto-inferred fallback
        return GetPropertyDescription(declaringType, prop.Name, prop.PropertyType);
    }

    /// <summary>
    /// Gets the final property purpose using priority resolution:
    /// 1. ToonDescription.Purpose (highest priority)
    /// 2. Auto-inferred purpose (fallback)
    /// </summary>
    private static string GetFinalPropertyPurpose(ToonPropertyAccessor prop, Type declaringType)
    {
        // Priority 1: ToonDescription.Purpose
        var customPurpose = prop.CustomDescription?.Purpose;
        if (!string.IsNullOrWhiteSpace(customPurpose))
        {
            // Check for placeholder resolution
            if (customPurpose.Contains("[#"))
            {
                return ResolvePurposePlaceholders(customPurpose, prop, declaringType);
            }
            return customPurpose;
        }

        // Priority 2: Auto-inferred fallback
        return GetPropertyPurpose(declaringType, prop.Name);
    }

    /// <summary>
    /// Gets formatted constraints string for a property:
    /// - Type Constraints (from CLR metadata)
    /// - DataAnnotations (from attributes)
    /// - Custom Constraints (from [ToonDescription])
    /// - Inferred Constraints (from naming conventions)
    /// </summary>
    private static string GetFinalPropertyConstraints(ToonPropertyAccessor prop, Type declaringType)
    {
        // Priority 1: Custom constraints from ToonDescription.Constraints (highest priority, can override via placeholders)
        var customConstraints = prop.CustomDescription?.Constraints;
        if (!string.IsNullOrWhiteSpace(customConstraints))
        {
            // Check for placeholder resolution for custom constraints
            if (customConstraints.Contains("[#"))
            {
                // If the placeholders resolve to nothing, the method falls through to the fully
                // automatic constraints below instead of returning an empty string.
                var resolvedConstraints = ResolveConstraintPlaceholders(customConstraints, prop);
                if (!string.IsNullOrWhiteSpace(resolvedConstraints))
                {
                    // Merge resolved custom constraints with base constraints
                    var baseConstraints = ExtractTypeConstraints(prop.PropertyType);
                    var inferredConstraints = GetInferredConstraints(prop.PropertyType, prop.Name);
                    // Resolved custom constraints are merged with type and inferred constraints,
                    // but DataAnnotations are not merged in. They appear only when they are named
                    // by placeholder.
                    return MergeConstraints(baseConstraints, null, inferredConstraints, resolvedConstraints);
                }
            }
            else
            {
                // Custom constraints without placeholders are returned verbatim, with no type or
                // annotation constraints added.
                return customConstraints;
            }
        }

        // Priority 2: Auto-extracted constraints (always present, used as base)
        var msConstraints = ExtractDataAnnotationConstraints(prop.PropertyInfo);
        var typeConstraints = ExtractTypeConstraints(prop.PropertyType);
        var inferredConstraintsAuto = GetInferredConstraints(prop.PropertyType, prop.Name);

        return MergeConstraints(typeConstraints, msConstraints, inferredConstraintsAuto, null);
    }

    /// <summary>
    /// Gets formatted examples string for a property.
    /// Priority: Custom Examples > Empty
    /// </summary>
    private static string GetFinalPropertyExamples(ToonPropertyAccessor prop)
    {
        var customExamples = prop.CustomDescription?.Examples;
        if (!string.IsNullOrWhiteSpace(customExamples))
        {
            // Check for placeholder resolution (e.g., [#GeneratedExample])
            if (customExamples.Contains("[#"))
            {
                return ResolveExamplesPlaceholders(customExamples, prop);
            }
            return customExamples;
        }
        
        return string.Empty;
    }

    /// <summary>
    /// Gets the final type-level description using placeholder resolution.
    /// </summary>
    private static string GetFinalTypeDescription(Type type, ToonTypeMetadata metadata)
    {
        var customDesc = metadata.CustomDescription?.Description;
        if (!string.IsNullOrWhiteSpace(customDesc))
        {
            // Check for placeholder resolution
            if (customDesc.Contains("[#"))
            {
                return ResolveTypeDescriptionPlaceholders(customDesc, type);
            }
            return customDesc;
        }

        var descAttr = type.GetCustomAttribute<DescriptionAttribute>();
        if (descAttr != null && !string.IsNullOrWhiteSpace(descAttr.Description))
            return descAttr.Description;

        return GetTypeDescription(type);
    }

    /// <summary>
    /// Resolves [#PlaceholderName] in type description templates
    /// </summary>
    private static string ResolveTypeDescriptionPlaceholders(string template, Type type)
    {
        var result = template;
        
        // [#Description] - from System.ComponentModel.Description attribute
        if (result.Contains("[#Description]"))
        {
            var descAttr = type.GetCustomAttribute<DescriptionAttribute>();
            result = result.Replace("[#Description]", descAttr?.Description ?? "");
        }
        
        // [#DisplayName] - from System.ComponentModel.DisplayName attribute
        if (result.Contains("[#DisplayName]"))
        {
            var displayAttr = type.GetCustomAttribute<DisplayNameAttribute>();
            result = result.Replace("[#DisplayName]", displayAttr?.DisplayName ?? type.Name);
        }
        
        // [#SmartDescription] - inferred from type context
        if (result.Contains("[#SmartDescription]"))
        {
            var inferredDesc = GetTypeDescription(type);
            result = result.Replace("[#SmartDescription]", inferredDesc);
        }
        
        return CleanupPlaceholders(result);
    }

    /// <summary>
    /// Gets the final type-level purpose using placeholder resolution.
    /// </summary>
    private static string GetFinalTypePurpose(Type type, ToonTypeMetadata metadata)
    {
        var customPurpose = metadata.CustomDescription?.Purpose;
        if (!string.IsNullOrWhiteSpace(customPurpose))
        {
            // Check for placeholder resolution
            if (customPurpose.Contains("[#"))
            {
                return ResolveTypePurposePlaceholders(customPurpose, type);
            }
            return customPurpose;
        }

        return string.Empty;
    }

    /// <summary>
    /// Resolves [#PlaceholderName] in type purpose templates
    /// </summary>
    private static string ResolveTypePurposePlaceholders(string template, Type type)
    {
        var result = template;
        
        // [#SmartPurpose] - no type-level inference, removed
        if (result.Contains("[#SmartPurpose]"))
        {
            // Types have no inferred purpose, so this placeholder always becomes empty.
            result = result.Replace("[#SmartPurpose]", "");
        }
        
        return CleanupPlaceholders(result);
    }

    /// <summary>
    /// Gets relationship hint text from metadata.
    /// </summary>
    private static string GetRelationshipHint(RelationshipMetadata metadata)
    {
        var hints = new List<string>();

        if (metadata.IsPrimaryKey)
            hints.Add("primary-key");

        if (!string.IsNullOrEmpty(metadata.ForeignKeyNavigationProperty))
            hints.Add($"fk->{metadata.ForeignKeyNavigationProperty}");

        if (metadata.NavigationType.HasValue)
        {
            var navTypeStr = metadata.NavigationType.Value switch
            {
                ToonRelationType.ManyToOne => "many-to-one",
                ToonRelationType.OneToMany => "one-to-many",
                ToonRelationType.OneToOne => "one-to-one",
                ToonRelationType.ManyToMany => "many-to-many",
                _ => null
            };
            if (navTypeStr != null) hints.Add(navTypeStr);
        }

        if (!string.IsNullOrEmpty(metadata.InverseProperty))
            hints.Add($"inverse:{metadata.InverseProperty}");

        return hints.Count > 0 ? string.Join(", ", hints) : string.Empty;
    }

    /// <summary>
    /// Relationship metadata extracted from properties/types.
    /// </summary>
    private sealed class RelationshipMetadata
    {
        public bool IsPrimaryKey { get; set; }
        public string? ForeignKeyNavigationProperty { get; set; }
        public ToonRelationType? NavigationType { get; set; }
        public string? InverseProperty { get; set; }
    }

    /// <summary>
    /// Detects relationship metadata from CLR attributes and conventions.
    /// Priority: [ToonDescription] → EF Core → LINQ to DB → Conventions
    /// </summary>
    private static RelationshipMetadata DetectRelationshipMetadata(PropertyInfo property, ToonDescriptionAttribute? customDescription)
    {
        var metadata = new RelationshipMetadata();

        // 1. Primary Key Detection
        if (customDescription?.IsPrimaryKey.HasValue == true)
        {
            metadata.IsPrimaryKey = customDescription.IsPrimaryKey.Value;
        }
        else if (TryGetEFCoreKey(property) || TryGetLinq2DbPrimaryKey(property))
        {
            metadata.IsPrimaryKey = true;
        }
        else
        {
            metadata.IsPrimaryKey = IsConventionPrimaryKey(property);
        }

        // 2. Foreign Key Detection
        if (!string.IsNullOrEmpty(customDescription?.ForeignKey))
        {
            metadata.ForeignKeyNavigationProperty = customDescription.ForeignKey;
        }
        else
        {
            var efFk = TryGetEFCoreForeignKey(property);
            if (!string.IsNullOrEmpty(efFk))
            {
                metadata.ForeignKeyNavigationProperty = efFk;
            }
            else
            {
                metadata.ForeignKeyNavigationProperty = DetectConventionForeignKey(property);
            }
        }

        // 3. Navigation Type Detection
        if (customDescription?.Navigation.HasValue == true)
        {
            metadata.NavigationType = customDescription.Navigation.Value;
        }
        else
        {
            var linq2dbNav = TryGetLinq2DbNavigation(property);
            if (linq2dbNav.HasValue)
            {
                metadata.NavigationType = linq2dbNav.Value;
            }
            else
            {
                metadata.NavigationType = DetectConventionNavigation(property);
            }
        }

        // 4. Inverse Property Detection
        if (!string.IsNullOrEmpty(customDescription?.InverseProperty))
        {
            metadata.InverseProperty = customDescription.InverseProperty;
        }
        else
        {
            var efInverse = TryGetEFCoreInverseProperty(property);
            if (!string.IsNullOrEmpty(efInverse))
            {
                metadata.InverseProperty = efInverse;
            }
        }

        return metadata;
    }

    /// <summary>
    /// Detect primary key using framework conventions (Id, TypeName+Id).
    /// </summary>
    private static bool IsConventionPrimaryKey(PropertyInfo property)
    {
        // Convention: Property type must be int, long or Guid
        if (property.PropertyType != typeof(int) &&
            property.PropertyType != typeof(long) &&
            property.PropertyType != typeof(Guid))
        {
            return false;
        }

        // Convention 1: Property name is "Id"
        if (property.Name.Equals("Id", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Convention 2: Property name is "{TypeName}Id"
        if (property.Name.Equals(property.DeclaringType?.Name + "Id", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Detect foreign key using framework conventions ({NavigationProperty}Id).
    /// </summary>
    private static string? DetectConventionForeignKey(PropertyInfo property)
    {
        // Convention: Must be a value type
        if (!property.PropertyType.IsValueType)
        {
            return null;
        }

        // Convention: Property ends with "Id"
        if (!property.Name.EndsWith("Id", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // The navigation property name is FK name minus "Id" suffix
        var navigationPropertyName = property.Name.Substring(0, property.Name.Length - 2);
        
        var declaringType = property.DeclaringType;
        if (declaringType == null)
        {
            return null;
        }

        // Find the navigation property
        var navProp = declaringType.GetProperty(navigationPropertyName, BindingFlags.Public | BindingFlags.Instance);
        if (navProp == null || JsonUtilities.IsPrimitiveOrStringFast(navProp.PropertyType))
        {
            return null;
        }

        // Navigation property must be an entity with a primary key
        if (!HasPrimaryKeyProperty(navProp.PropertyType))
        {
            return null;
        }

        return navigationPropertyName;
    }

    /// <summary>
    /// Detect navigation type using framework conventions.
    /// </summary>
    private static ToonRelationType? DetectConventionNavigation(PropertyInfo property)
    {
        var type = property.PropertyType;

        // Skip primitives
        if (JsonUtilities.IsPrimitiveOrStringFast(type))
        {
            return null;
        }

        // Collection types → OneToMany
        if (typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string))
        {
            var elementType = JsonUtilities.GetCollectionElementType(in type);
            if (elementType != null && HasPrimaryKeyProperty(elementType))
            {
                return ToonRelationType.OneToMany;
            }
            return null;
        }

        // Navigate to another entity → ManyToOne
        if (HasPrimaryKeyProperty(type))
        {
            // Check if the declaring type has a foreign key property for this navigation
            var declaringType = property.DeclaringType;
            if (declaringType != null)
            {
                // A reference property counts as many-to-one only if a value-typed sibling named
                // property name plus "Id" exists, for example Customer with CustomerId.
                var fkPropName = property.Name + "Id";
                var fkProp = declaringType.GetProperty(fkPropName, BindingFlags.Public | BindingFlags.Instance);
                if (fkProp != null && fkProp.PropertyType.IsValueType)
                {
                    return ToonRelationType.ManyToOne;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Check if type has a primary key property.
    /// </summary>
    private static bool HasPrimaryKeyProperty(Type type)
    {
        if (JsonUtilities.IsPrimitiveOrStringFast(type))
        {
            return false;
        }

        var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

        // Check for explicit [ToonDescription(IsPrimaryKey = true)]
        foreach (var prop in properties)
        {
            // Only an explicit true counts here. Unlike IsConventionPrimaryKey, the naming check
            // below accepts any value type as a key.
            if (prop.GetCustomAttribute<ToonDescriptionAttribute>()?.IsPrimaryKey == true)
            {
                return true;
            }
        }

        // Check for convention-based Id
        foreach (var prop in properties)
        {
            if ((prop.Name.Equals("Id", StringComparison.OrdinalIgnoreCase) ||
                 prop.Name.Equals(type.Name + "Id", StringComparison.OrdinalIgnoreCase)) &&
                prop.PropertyType.IsValueType)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Try to get EF Core [Key] attribute.
    /// </summary>
    private static bool TryGetEFCoreKey(PropertyInfo property)
    {
        // Attributes are matched by simple type name only, so any attribute class named
        // KeyAttribute counts, whatever its namespace. No ORM package reference is needed.
        var keyAttr = property.GetCustomAttributes()
            .FirstOrDefault(a => a.GetType().Name == "KeyAttribute");
        return keyAttr != null;
    }

    /// <summary>
    /// Try to get EF Core [ForeignKey] attribute.
    /// </summary>
    private static string? TryGetEFCoreForeignKey(PropertyInfo property)
    {
        var fkAttr = property.GetCustomAttributes()
            .FirstOrDefault(a => a.GetType().Name == "ForeignKeyAttribute");

        if (fkAttr != null)
        {
            var nameProp = fkAttr.GetType().GetProperty("Name");
            return nameProp?.GetValue(fkAttr) as string;
        }

        return null;
    }

    /// <summary>
    /// Try to get EF Core [InverseProperty] attribute.
    /// </summary>
    private static string? TryGetEFCoreInverseProperty(PropertyInfo property)
    {
        var inverseAttr = property.GetCustomAttributes()
            .FirstOrDefault(a => a.GetType().Name == "InversePropertyAttribute");

        if (inverseAttr != null)
        {
            var propertyProp = inverseAttr.GetType().GetProperty("Property");
            return propertyProp?.GetValue(inverseAttr) as string;
        }

        return null;
    }

    /// <summary>
    /// Try to get LINQ to DB [PrimaryKey] attribute.
    /// </summary>
    private static bool TryGetLinq2DbPrimaryKey(PropertyInfo property)
    {
        var pkAttr = property.GetCustomAttributes()
            .FirstOrDefault(a => a.GetType().Name == "PrimaryKeyAttribute");
        return pkAttr != null;
    }

    /// <summary>
    /// Try to get LINQ to DB [Association] attribute.
    /// </summary>
    private static ToonRelationType? TryGetLinq2DbNavigation(PropertyInfo property)
    {
        var assocAttr = property.GetCustomAttributes()
            .FirstOrDefault(a => a.GetType().Name == "AssociationAttribute");

        if (assocAttr == null)
            return null;

        var queryExprProp = assocAttr.GetType().GetProperty("QueryExpressionMethod");
        var queryExpr = queryExprProp?.GetValue(assocAttr) as string;

        // When a query expression is set, no direction is inferred here, so the naming conventions
        // decide instead.
        if (!string.IsNullOrEmpty(queryExpr))
        {
            // Has custom query expression - could be many-to-many
            return null; // Hard to determine without runtime analysis
        }

        // Check for ThisKey/OtherKey to determine direction
        var thisKeyProp = assocAttr.GetType().GetProperty("ThisKey");
        var otherKeyProp = assocAttr.GetType().GetProperty("OtherKey");

        var thisKey = thisKeyProp?.GetValue(assocAttr) as string;
        var otherKey = otherKeyProp?.GetValue(assocAttr) as string;

        // Simplification: if it has both keys, it's a relationship
        // We'd need more context to determine exact type
        var propType = property.PropertyType;

        // Any enumerable property gets one-to-many, whether or not ThisKey and OtherKey are set.
        // Anything else gets many-to-one.
        if (typeof(IEnumerable).IsAssignableFrom(propType) && propType != typeof(string))
        {
            // Collection → likely OneToMany or ManyToMany
            if (!string.IsNullOrEmpty(thisKey) && !string.IsNullOrEmpty(otherKey))
            {
                return ToonRelationType.OneToMany;
            }
            return ToonRelationType.OneToMany;
        }
        
        // Single entity → ManyToOne or OneToOne
        return ToonRelationType.ManyToOne;
    }

    #endregion
    #region Table Name Detection

    /// <summary>
    /// Detect entity table name from ORM attributes (EF Core, LINQ to DB) or type name.
    /// Priority: [ToonDescription(TableName)] → EF Core → LINQ to DB → Type name
    /// </summary>
    internal static string DetectTableName(Type type, ToonDescriptionAttribute? customDescription)
    {
        // 1. Check for explicit TableName in ToonDescription
        if (!string.IsNullOrEmpty(customDescription?.TableName))
        {
            return customDescription.TableName;
        }

        // 2. Check for EF Core [Table] attribute
        var efTableName = TryGetEFCoreTableName(type);
        if (!string.IsNullOrEmpty(efTableName))
        {
            return efTableName;
        }

        // 3. Check for LINQ to DB [Table] attribute
        var linq2dbTableName = TryGetLinq2DbTableName(type);
        if (!string.IsNullOrEmpty(linq2dbTableName))
        {
            return linq2dbTableName;
        }

        // 4. Fallback to type name
        return type.Name;
    }

    /// <summary>
    /// Try to get EF Core [Table(Name = "...")] attribute.
    /// </summary>
    private static string? TryGetEFCoreTableName(Type type)
    {
        // Use reflection to find TableAttribute without EF Core dependency
        var tableAttr = type.GetCustomAttributes()
            .FirstOrDefault(a => a.GetType().Name == "TableAttribute");

        if (tableAttr != null)
        {
            // TableAttribute has Name and Schema properties
            var nameProp = tableAttr.GetType().GetProperty("Name");
            return nameProp?.GetValue(tableAttr) as string;
        }

        return null;
    }

    /// <summary>
    /// Try to get LINQ to DB [Table(Name = "...")] attribute.
    /// </summary>
    private static string? TryGetLinq2DbTableName(Type type)
    {
        // Use reflection to find LINQ to DB Table attribute without dependency
        var tableAttr = type.GetCustomAttributes()
            .FirstOrDefault(a => a.GetType().Name == "TableAttribute");

        if (tableAttr != null)
        {
            var nameProp = tableAttr.GetType().GetProperty("Name");
            return nameProp?.GetValue(tableAttr) as string;
        }

        return null;
    }
    #endregion
    #endregion


    #region Cache
    /// <summary>
    /// Pool of reusable serialization contexts.
    /// </summary>
    private static class ToonSerializationContextPool
    {
        private static readonly ConcurrentQueue<ToonSerializationContext> Pool = new();
        private const int MaxPoolSize = 16;
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ToonSerializationContext Get(AcToonSerializerOptions options)
        {
            if (Pool.TryDequeue(out var context))
            {
                // Reset reapplies the new options to a recycled context. Reference dictionaries
                // are allocated lazily here, so a context first built with reference handling off
                // gets them the first time it is reused with it on.
                context.Reset(options);
                return context;
            }
            return new ToonSerializationContext(options);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Return(ToonSerializationContext context)
        {
            // At most 16 contexts are kept. Any context returned while the pool is full is simply
            // dropped for garbage collection.
            if (Pool.Count < MaxPoolSize)
            {
                // Clear empties the builder and all tracking sets, so no output or reference ids
                // leak into the next serialization.
                context.Clear();
                Pool.Enqueue(context);
            }
        }
    }

    /// <summary>
    /// Serialization context that holds state during serialization.
    /// Uses reference-equality dictionaries for reference tracking.
    /// </summary>
    private sealed class ToonSerializationContext
    {
        private readonly StringBuilder _builder;
        
        // Lazy allocated dictionaries
        private Dictionary<object, int>? _scanOccurrences;
        private Dictionary<object, int>? _writtenRefs;
        private HashSet<object>? _multiReferenced;
        private HashSet<Type>? _registeredTypes;
        
        private int _nextRefId;
        
        public AcToonSerializerOptions Options { get; private set; }
        public int CurrentIndentLevel { get; set; }
        public bool UseReferenceHandling { get; private set; }
        /// <summary>
        /// The depth limit is stored as a byte, so it can range from 0 to 255.
        /// </summary>
        public byte MaxDepth { get; private set; }
        
        public ToonSerializationContext(AcToonSerializerOptions options)
        {
            _builder = new StringBuilder(4096);
            Options = options;
            Reset(options);
        }
        
        public void Reset(AcToonSerializerOptions options)
        {
            Options = options;
            UseReferenceHandling = options.UseReferenceHandling;
            MaxDepth = options.MaxDepth;
            CurrentIndentLevel = 0;
            // Reference ids start at 1 for every serialization, so the first shared object is
            // always written as "@1".
            _nextRefId = 1;
            
            // Lazy allocate to avoid allocations when reference handling is disabled
            if (UseReferenceHandling)
            {
                // These collections compare by reference identity, so two distinct objects whose
                // Equals says they are equal are still tracked and labelled separately.
                _scanOccurrences ??= new Dictionary<object, int>(64, Serializers.Jsons.ReferenceEqualityComparer.Instance);
                _writtenRefs ??= new Dictionary<object, int>(32, Serializers.Jsons.ReferenceEqualityComparer.Instance);
                _multiReferenced ??= new HashSet<object>(32, Serializers.Jsons.ReferenceEqualityComparer.Instance);
            }
            _registeredTypes ??= new HashSet<Type>(16);
        }
        
        public void Clear()
        {
            _builder.Clear();
            _scanOccurrences?.Clear();
            _writtenRefs?.Clear();
            _multiReferenced?.Clear();
            _registeredTypes?.Clear();
            CurrentIndentLevel = 0;
            _nextRefId = 1;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TrackForScanning(object obj)
        {
            // When reference handling is off, the dictionaries are never allocated. Every object
            // then counts as new, and nothing is ever marked as shared.
            if (_scanOccurrences == null)
                return true;
            
            // The first sighting of an object stores a count of 1 and lets the scan descend into
            // it. Any later sighting adds the object to the multi-referenced set and returns
            // false, so shared subtrees and cycles are walked only once.
            ref var count = ref CollectionsMarshal.GetValueRefOrAddDefault(_scanOccurrences, obj, out var exists);
            if (exists)
            {
                count++;
                _multiReferenced!.Add(obj);
                return false;
            }
            count = 1;
            return true;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ShouldWriteRef(object obj, out int refId)
        {
            if (_multiReferenced != null && 
                _multiReferenced.Contains(obj) && 
                !_writtenRefs!.ContainsKey(obj))
            {
                refId = _nextRefId++;
                return true;
            }
            refId = 0;
            return false;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void MarkAsWritten(object obj, int refId) => _writtenRefs![obj] = refId;
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryGetExistingRef(object obj, out int refId)
        {
            if (_writtenRefs != null && _writtenRefs.TryGetValue(obj, out refId))
                return true;
            refId = 0;
            return false;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool RegisterType(Type type) => _registeredTypes?.Add(type) ?? false;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsTypeRegistered(Type type) => _registeredTypes?.Contains(type) ?? false;
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(string text) => _builder.Append(text);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(char c) => _builder.Append(c);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteLine() => _builder.AppendLine();
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteLine(string text) => _builder.AppendLine(text);
        
        public void WriteIndent()
        {
            if (!Options.UseIndentation) return;
            for (int i = 0; i < CurrentIndentLevel; i++)
            {
                _builder.Append(Options.IndentString);
            }
        }
        
        public void WriteIndentedLine(string text)
        {
            WriteIndent();
            WriteLine(text);
        }
        
        /// <summary>
        /// Writes a property line with an optional inline comment.
        /// Format: name=value  # comment
        /// </summary>
        public void WriteProperty(string name, string value, string? inlineComment = null)
        {
            WriteIndent();
            _builder.Append(name);
            if (Options.UseIndentation)
            {
                _builder.Append(" = ");
            }
            else
            {
                _builder.Append('=');
            }
            _builder.Append(value);
            if (inlineComment != null && Options.UseInlineComments)
            {
                _builder.Append("  # ");
                _builder.Append(inlineComment);
            }
            WriteLine();
        }
        
        /// <summary>
        /// Writes a comment line (starts with #).
        /// </summary>
        public void WriteComment(string comment)
        {
            WriteIndent();
            _builder.Append("# ");
            _builder.AppendLine(comment);
        }
        
        public string GetResult()
        {
            return _builder.ToString();
        }
    }

    /// <summary>
    /// Type metadata cache for TOON serialization.
    /// </summary>
    private sealed class ToonTypeMetadata
    {
        public string TypeName { get; }
        public string ShortTypeName { get; }
        public ToonPropertyAccessor[] Properties { get; }
        public bool IsCollection { get; }
        public bool IsDictionary { get; }
        public Type? ElementType { get; }
        public ToonDescriptionAttribute? CustomDescription { get; }
        
        public ToonTypeMetadata(Type type)
        {
            TypeName = type.FullName ?? type.Name;
            ShortTypeName = type.Name;
            CustomDescription = type.GetCustomAttribute<ToonDescriptionAttribute>();
            
            // The dictionary check comes first, so dictionaries are never treated as collections,
            // even though they are enumerable.
            IsDictionary = JsonUtilities.IsDictionaryType(in type, out _, out _);
            if (!IsDictionary)
            {
                ElementType = JsonUtilities.GetCollectionElementType(in type);
                IsCollection = ElementType != null;
            }
            
            if (!IsCollection && !IsDictionary && !JsonUtilities.IsPrimitiveOrStringFast(type))
            {
                // Only public, readable, non-indexed instance properties without a JSON ignore
                // attribute are serialized, in reflection order.
                Properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && !JsonUtilities.HasJsonIgnoreAttribute(p))
                    .Select(p => new ToonPropertyAccessor(p))
                    .ToArray();
            }
            else
            {
                Properties = Array.Empty<ToonPropertyAccessor>();
            }
        }
    }

    private sealed class ToonPropertyAccessor
    {
        private readonly Func<object, object?> _getter;
        
        public string Name { get; }
        public Type PropertyType { get; }
        public PropertyInfo PropertyInfo { get; }
        public TypeCode PropertyTypeCode { get; }
        public string TypeDisplayName { get; }
        public bool IsNullable { get; }
        public ToonDescriptionAttribute? CustomDescription { get; }
        
        public ToonPropertyAccessor(PropertyInfo prop)
        {
            Name = prop.Name;
            PropertyType = prop.PropertyType;
            PropertyInfo = prop;
            
            var underlyingType = Nullable.GetUnderlyingType(PropertyType);
            IsNullable = underlyingType != null;
            var actualType = underlyingType ?? PropertyType;
            PropertyTypeCode = Type.GetTypeCode(actualType);
            TypeDisplayName = BuildTypeDisplayName(PropertyType);
            CustomDescription = prop.GetCustomAttribute<ToonDescriptionAttribute>();
            
            _getter = CreateCompiledGetter(prop.DeclaringType!, prop);
        }
        
        /// <summary>
        /// Creates optimized getter using Expression Trees.
        /// </summary>
        private static Func<object, object?> CreateCompiledGetter(Type declaringType, PropertyInfo prop)
        {
            var instance = Expression.Parameter(typeof(object), "obj");
            // The getter casts to the declaring type, so it works for inherited properties on
            // derived instances. An object of an unrelated type throws an InvalidCastException.
            var convertedInstance = Expression.Convert(instance, declaringType);
            var propAccess = Expression.Property(convertedInstance, prop);
            // Value-type results are boxed here, which is why callers can compare them to null.
            var convertedResult = Expression.Convert(propAccess, typeof(object));
            
            // Compilation is done once per property. The metadata is cached globally per type, so
            // the cost is paid once per process.
            return Expression.Lambda<Func<object, object?>>(convertedResult, instance).Compile();
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public object? GetValue(object obj) => _getter(obj);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsDefaultValue(object? value)
        {
            // Null always counts as default, so omitting defaults also drops null reference
            // properties.
            if (value == null) return true;
            
            // PropertyTypeCode comes from the underlying type, so a nullable int holding 0 is also
            // treated as a default value.
            return PropertyTypeCode switch
            {
                TypeCode.Int32 => (int)value == 0,
                TypeCode.Int64 => (long)value == 0,
                TypeCode.Double => (double)value == 0,
                TypeCode.Decimal => (decimal)value == 0,
                TypeCode.Single => (float)value == 0,
                TypeCode.Byte => (byte)value == 0,
                TypeCode.Int16 => (short)value == 0,
                TypeCode.UInt16 => (ushort)value == 0,
                TypeCode.UInt32 => (uint)value == 0,
                TypeCode.UInt64 => (ulong)value == 0,
                TypeCode.SByte => (sbyte)value == 0,
                TypeCode.Boolean => (bool)value == false,
                TypeCode.String => string.IsNullOrEmpty((string)value),
                _ when PropertyType.IsEnum => Convert.ToInt32(value) == 0,
                _ when PropertyType == JsonUtilities.GuidType => (Guid)value == Guid.Empty,
                _ => false
            };
        }
        
        /// <summary>
        /// Builds a human-readable type name for TOON type hints.
        /// </summary>
        private static string BuildTypeDisplayName(Type type)
        {
            var underlyingType = Nullable.GetUnderlyingType(type);
            var isNullable = underlyingType != null;
            var actualType = underlyingType ?? type;
            
            var typeCode = Type.GetTypeCode(actualType);
            var typeName = typeCode switch
            {
                TypeCode.Int32 => "int32",
                TypeCode.Int64 => "int64",
                TypeCode.Double => "float64",
                TypeCode.Decimal => "decimal",
                TypeCode.Single => "float32",
                TypeCode.Boolean => "bool",
                TypeCode.String => "string",
                TypeCode.DateTime => "datetime",
                TypeCode.Byte => "byte",
                TypeCode.Int16 => "int16",
                TypeCode.UInt16 => "uint16",
                TypeCode.UInt32 => "uint32",
                TypeCode.UInt64 => "uint64",
                TypeCode.SByte => "sbyte",
                TypeCode.Char => "char",
                _ => GetComplexTypeName(actualType)
            };
            
            return isNullable ? typeName + "?" : typeName;
        }
        
        private static string GetComplexTypeName(Type type)
        {
            if (type == JsonUtilities.GuidType) return "guid";
            if (type == JsonUtilities.DateTimeOffsetType) return "datetimeoffset";
            if (type == JsonUtilities.TimeSpanType) return "timespan";
            if (type.IsEnum) return "enum";
            
            var elementType = JsonUtilities.GetCollectionElementType(in type);
            if (elementType != null)
            {
                // Collection names are built recursively, for example List<int?> becomes
                // "int32?[]".
                var elementTypeName = BuildTypeDisplayName(elementType);
                return elementTypeName + "[]";
            }
            
            if (JsonUtilities.IsDictionaryType(in type, out var keyType, out var valueType))
            {
                var keyName = keyType != null ? BuildTypeDisplayName(keyType) : "object";
                var valueName = valueType != null ? BuildTypeDisplayName(valueType) : "object";
                // Dictionary names use the same short names, for example "dict<string, int32>".
                return $"dict<{keyName}, {valueName}>";
            }
            
            return type.Name;
        }
    }
    #endregion
}
