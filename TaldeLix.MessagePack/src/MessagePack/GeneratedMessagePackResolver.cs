/*
 * Resolves MessagePack formatters for three application types: two enums written as single bytes,
 * and a log item written as a fixed-position array. A caller asks the shared Instance for a
 * formatter of T. The per-type cache then asks the helper once, and the helper maps the type
 * through a lookup table to a switch that builds the matching formatter; any other type gets null.
 * The log item formatter puts each property at a fixed array index and fills every other slot with
 * nil, and its reader walks the same indices.
 */
using System;
using System.Collections.Generic;
using global::MessagePack;

namespace MessagePack
{
    internal class GeneratedMessagePackResolver : global::MessagePack.IFormatterResolver
    {
        /// <summary>
        /// The constructor is private, so this field is the only instance. It holds no per-instance
        /// state, because all caching lives in the static generic class below.
        /// </summary>
        public static readonly global::MessagePack.IFormatterResolver Instance = new GeneratedMessagePackResolver();

        GeneratedMessagePackResolver()
        {
        }

        /// <summary>
        /// Reads the static field of FormatterCache&lt;T&gt;, so lookup and construction for a
        /// given T run at most once per process. A null result tells MessagePack that this resolver
        /// does not handle T.
        /// </summary>
        public global::MessagePack.Formatters.IMessagePackFormatter<T> GetFormatter<T>()
        {
            return FormatterCache<T>.Formatter;
        }

        /// <summary>
        /// A separate closed class exists for each T, and the runtime runs its static constructor
        /// once, before the field is first read, so construction needs no lock of its own.
        /// </summary>
        static class FormatterCache<T>
        {
            public static readonly global::MessagePack.Formatters.IMessagePackFormatter<T> Formatter;

            static FormatterCache()
            {
                var f = GeneratedMessagePackResolverGetFormatterHelper.GetFormatter(typeof(T));
                // Formatter stays at its default null when the helper returns null. The cast is
                // reached only when the helper built a formatter for exactly this type, so it
                // matches T.
                if (f != null)
                {
                    Formatter = (global::MessagePack.Formatters.IMessagePackFormatter<T>)f;
                }
            }
        }

        static class GeneratedMessagePackResolverGetFormatterHelper
        {
            /// <summary>
            /// Maps each supported type to the case number used by the switch in GetFormatter, and
            /// the capacity of 3 matches the three entries. Matching is by exact Type, so a class
            /// derived from the log item, or a nullable form of either enum, finds no entry.
            /// </summary>
            static readonly global::System.Collections.Generic.Dictionary<Type, int> closedTypeLookup = new global::System.Collections.Generic.Dictionary<Type, int>(3){{ typeof(global::TaldeLix.Core.Enums.AppType), 0 }, { typeof(global::TaldeLix.Core.Loggers.LogLevel), 1 }, { typeof(global::TaldeLix.Entities.Server.LogItems.AcLogItem), 2 }};
            internal static object GetFormatter(Type t)
            {
                int key;
                if (!closedTypeLookup.TryGetValue(t, out key)) return null;

                // Each call builds a new formatter; reuse comes only from FormatterCache keeping
                // the result.
                switch (key)
                {
                    case 0: return new GeneratedMessagePackResolver.TaldeLix.Core.Enums.AppTypeFormatter();
                    case 1: return new GeneratedMessagePackResolver.TaldeLix.Core.Loggers.LogLevelFormatter();
                    case 2: return new GeneratedMessagePackResolver.TaldeLix.Entities.Server.LogItems.AcLogItemFormatter();
                    default: return null;
                }
            }
        }

#pragma warning disable 168
#pragma warning disable 219
#pragma warning disable 618
#pragma warning disable 612

        /// <summary>
        /// These nested classes repeat the namespaces of the target types, so each formatter's full
        /// name shows which type it handles. Because a class named TaldeLix exists inside the
        /// resolver, the target types are written with global:: to reach the real namespace.
        /// </summary>
        internal class TaldeLix
        {
            internal class Entities
            {
                internal class Server
                {
                    internal class LogItems
                    {
                        /// <summary>
                        /// Writes the log item as an array indexed by key number rather than as a
                        /// map of property names, so the reading side must agree on every index.
                        /// </summary>
                        internal sealed class AcLogItemFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::TaldeLix.Entities.Server.LogItems.AcLogItem>
                        {

                            public void Serialize(ref MessagePackWriter writer, global::TaldeLix.Entities.Server.LogItems.AcLogItem value, global::MessagePack.MessagePackSerializerOptions options)
                            {
                                // A null item becomes a single nil, which Deserialize turns back
                                // into null through TryReadNil.
                                if (value == null)
                                {
                                    writer.WriteNil();
                                    return;
                                }

                                var formatterResolver = options.Resolver;
                                // The array has 61 slots because the highest key in use is 60.
                                // Slots are written strictly in order, so each unused index gets a
                                // nil placeholder; for example, TimeStampUtc lands at index 5
                                // after the five nils for indices 0 to 4.
                                writer.WriteArrayHeader(61);
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.TimeStampUtc, options);
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                formatterResolver.GetFormatterWithVerify<global::TaldeLix.Core.Enums.AppType>().Serialize(ref writer, value.AppType, options);
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                formatterResolver.GetFormatterWithVerify<global::TaldeLix.Core.Loggers.LogLevel>().Serialize(ref writer, value.LogLevel, options);
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                // ThreadId goes out as a plain integer at index 25, without going
                                // through a resolver formatter.
                                writer.Write(value.ThreadId);
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                // The string formatter writes nil for a null string, so a null
                                // CategoryName looks the same on the wire as an unused slot.
                                formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.CategoryName, options);
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.CallerName, options);
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Text, options);
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ErrorType, options);
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Exception, options);
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                // Id at index 55 and LogHeaderId at index 60 close the array.
                                // Nothing is written after index 60, which keeps the element count
                                // equal to the 61 in the header.
                                writer.Write(value.Id);
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.WriteNil();
                                writer.Write(value.LogHeaderId);
                            }

                            public global::TaldeLix.Entities.Server.LogItems.AcLogItem Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                            {
                                // A nil in place of the array yields null, matching the nil
                                // written for a null item.
                                if (reader.TryReadNil())
                                {
                                    return null;
                                }

                                // DepthStep raises the reader's nesting depth and throws once it
                                // passes the limit in the security options. It must stay paired
                                // with the decrement before the return.
                                options.Security.DepthStep(ref reader);
                                var formatterResolver = options.Resolver;
                                // The length comes from the data and is not assumed to be 61. A
                                // shorter array leaves later properties at whatever the
                                // constructor set, and a longer one has its extra elements
                                // skipped.
                                var length = reader.ReadArrayHeader();
                                var ____result = new global::TaldeLix.Entities.Server.LogItems.AcLogItem();

                                for (int i = 0; i < length; i++)
                                {
                                    // The loop index is the key number, so i == 20, for example,
                                    // reads LogLevel. Each case must consume exactly one element,
                                    // or every later index shifts.
                                    switch (i)
                                    {
                                        case 5:
                                            ____result.TimeStampUtc = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                                            break;
                                        case 15:
                                            ____result.AppType = formatterResolver.GetFormatterWithVerify<global::TaldeLix.Core.Enums.AppType>().Deserialize(ref reader, options);
                                            break;
                                        case 20:
                                            ____result.LogLevel = formatterResolver.GetFormatterWithVerify<global::TaldeLix.Core.Loggers.LogLevel>().Deserialize(ref reader, options);
                                            break;
                                        case 25:
                                            // ReadInt32 throws on nil, so index 25 must hold a
                                            // number.
                                            ____result.ThreadId = reader.ReadInt32();
                                            break;
                                        case 30:
                                            ____result.CategoryName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                            break;
                                        case 35:
                                            ____result.CallerName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                            break;
                                        case 40:
                                            ____result.Text = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                            break;
                                        case 45:
                                            ____result.ErrorType = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                            break;
                                        case 50:
                                            ____result.Exception = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                            break;
                                        case 55:
                                            ____result.Id = reader.ReadInt32();
                                            break;
                                        case 60:
                                            ____result.LogHeaderId = reader.ReadInt32();
                                            break;
                                        default:
                                            // Skip consumes the nil placeholders and any element
                                            // at an index with no property, keeping the reader's
                                            // position aligned with the loop index.
                                            reader.Skip();
                                            break;
                                    }
                                }

                                // Undoes the DepthStep taken before the array was read.
                                reader.Depth--;
                                return ____result;
                            }
                        }
                    }
                }
            }

            internal class Core
            {
                internal class Enums
                {
                    /// <summary>
                    /// Writes the enum's value, cast to byte, as a MessagePack integer and reads it
                    /// back with ReadByte. The wire form is therefore the numeric value, not the
                    /// name.
                    /// </summary>
                    internal sealed class AppTypeFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::TaldeLix.Core.Enums.AppType>
                    {

                        public void Serialize(ref MessagePackWriter writer, global::TaldeLix.Core.Enums.AppType value, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            writer.Write((byte)value);
                        }

                        public global::TaldeLix.Core.Enums.AppType Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            return (global::TaldeLix.Core.Enums.AppType)reader.ReadByte();
                        }
                    }
                }

                internal class Loggers
                {
                    /// <summary>
                    /// Uses the same byte form as AppTypeFormatter, here for log levels.
                    /// </summary>
                    internal sealed class LogLevelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::TaldeLix.Core.Loggers.LogLevel>
                    {

                        public void Serialize(ref MessagePackWriter writer, global::TaldeLix.Core.Loggers.LogLevel value, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            writer.Write((byte)value);
                        }

                        public global::TaldeLix.Core.Loggers.LogLevel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            return (global::TaldeLix.Core.Loggers.LogLevel)reader.ReadByte();
                        }
                    }
                }
            }
        }

#pragma warning restore 168
#pragma warning restore 219
#pragma warning restore 618
#pragma warning restore 612
    }
}
