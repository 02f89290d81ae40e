using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A part of a SIP message that can write itself in its wire form.
    /// </summary>
    public interface ISIPMessagePart
    {
        /// <summary>
        /// The part as it stands in the message text.
        /// </summary>
        string SIPStringPart();
    }

    /// <summary>
    /// A part of a SIP message that makes a deep copy of itself.
    /// </summary>
    public interface ISIPCloneable<T>
    {
        /// <summary>
        /// Returns a deep copy.
        /// </summary>
        T SIPClone();
    }

    /// <summary>
    /// Copies lists of message parts.
    /// </summary>
    public static class SIPClonableUtils
    {
        /// <summary>
        /// Copies each element into a new list (null stays null).
        /// </summary>
        public static List<T> SIPCloneEnum<T>(IEnumerable<T> items) where T : ISIPCloneable<T>
        {
            return items?.Select(item => item.SIPClone()).ToList();
        }
    }

    /// <summary>
    /// Writes lists of message parts.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Joins the wire forms of the parts with the separator.
        /// </summary>
        public static string InnerSepPrintList(IEnumerable<ISIPMessagePart> parts, string separator)
        {
            return string.Join(separator, parts.Select(part => part.SIPStringPart()));
        }
    }

    /// <summary>
    /// Compares sequences.
    /// </summary>
    public static class EnumUtils
    {
        /// <summary>
        /// True when both sequences hold equal elements in the same order (two nulls are equal).
        /// </summary>
        public static bool StructuralEquality<T>(IEnumerable<T> first, IEnumerable<T> second)
        {
            if (first == null || second == null)
            {
                return first == null && second == null;
            }
            return first.SequenceEqual(second);
        }
    }

    /// <summary>
    /// A name and an optional value (a URI or header parameter).
    /// </summary>
    public class SIPParam
    {
        /// <summary>The name.</summary>
        public string Name { get; private set; }

        /// <summary>The value (null when the parameter has none).</summary>
        public string Value { get; set; }

        /// <summary>
        /// Creates the parameter.
        /// </summary>
        public SIPParam(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Equal names (ignoring case) and values.
        /// </summary>
        public override bool Equals(object obj)
        {
            SIPParam other = obj as SIPParam;
            return other != null && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) && Value == other.Value;
        }

        /// <summary>
        /// The hash of the lower-case name.
        /// </summary>
        public override int GetHashCode()
        {
            return (Name ?? "").ToLowerInvariant().GetHashCode();
        }
    }

    /// <summary>
    /// A header parameter (name and optional value), e.g. ";tag=abc" or ";expires=60".
    /// </summary>
    public class GenericParam : IGenericParam, ISIPMessagePart, ISIPCloneable<GenericParam>
    {
        /// <summary>The name.</summary>
        public string Name { get; private set; }

        /// <summary>The value (null when the parameter has none).</summary>
        public string Value { get; private set; }

        /// <summary>
        /// Creates the parameter.
        /// </summary>
        public GenericParam(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>"name" or "name=value".</summary>
        public string SIPStringPart()
        {
            return Value == null ? Name : Name + "=" + Value;
        }

        /// <summary>A copy.</summary>
        public GenericParam SIPClone()
        {
            return new GenericParam(Name, Value);
        }

        /// <summary>
        /// Equal names (ignoring case) and values.
        /// </summary>
        public override bool Equals(object obj)
        {
            GenericParam other = obj as GenericParam;
            return other != null && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) && Value == other.Value;
        }

        /// <summary>
        /// The hash of the lower-case name.
        /// </summary>
        public override int GetHashCode()
        {
            return (Name ?? "").ToLowerInvariant().GetHashCode();
        }
    }

    /// <summary>
    /// A MIME media type: type and subtype, e.g. application/sdp.
    /// </summary>
    public class VoIPMediaType : ISIPMessagePart
    {
        /// <summary>The type, e.g. "application".</summary>
        public string Type { get; private set; }

        /// <summary>The subtype, e.g. "sdp".</summary>
        public string SubType { get; private set; }

        /// <summary>
        /// Creates the media type.
        /// </summary>
        public VoIPMediaType(string type, string subType)
        {
            Type = type;
            SubType = subType;
        }

        /// <summary>"type/subtype".</summary>
        public string SIPStringPart()
        {
            return Type + "/" + SubType;
        }

        /// <summary>"type/subtype".</summary>
        public override string ToString()
        {
            return SIPStringPart();
        }

        /// <summary>
        /// Equal type and subtype, ignoring case.
        /// </summary>
        public override bool Equals(object obj)
        {
            VoIPMediaType other = obj as VoIPMediaType;
            return other != null && string.Equals(Type, other.Type, StringComparison.OrdinalIgnoreCase)
                && string.Equals(SubType, other.SubType, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The hash of the lower-case text.
        /// </summary>
        public override int GetHashCode()
        {
            return SIPStringPart().ToLowerInvariant().GetHashCode();
        }
    }
}
