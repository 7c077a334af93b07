/*
 * Wraps a string as an extensible enumeration value tied to a marker type T, whose public static
 * Enum<T> fields form the set of known values. A value whose own string is null reads as the
 * per-type default set through SetDefault. Equality, hashing, ordering and ToString all go through
 * that resolved InternalValue. EnumUtils adds helpers for ordinary .NET enums: listing their
 * values and parsing a string case-insensitively, falling back to the first value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using JetBrains.Annotations;

namespace PtxUtils
{
    [Serializable]
    [StableAPI]
    public struct Enum<T> : IComparable<Enum<T>>
        where T : class, EnumType
    {
        /// <summary>
        /// Static fields of a generic struct exist once per closed type, so each T has its own
        /// default and its own known-value set.
        /// </summary>
        private static string defaultValue;

        private static HashSet<string> knownValues;


        private string internalValue;

        [StableAPI]
        public Enum(string value)
        {
            internalValue = value;
        }

        [StableAPI]
        public static void SetDefault(string value)
        {
            defaultValue = value;
        }

        [XmlText]
        [UsedImplicitly]
        [StableAPI]
        public string InternalValue
        {
            // A null own value falls back to the default, so Null and an instance created from
            // null compare equal to the default once SetDefault has been called.
            get { return internalValue ?? defaultValue; }
            set { internalValue = value; }
        }

        [StableAPI]
        public static bool IsKnownValue(Enum<T> val)
        {
            // Built lazily from T's fields on first use. The set is filled before it is published,
            // so concurrent first calls each build a whole set and never see a partial one.
            if (knownValues == null)
            {
                var values = new HashSet<string>();
                Type t = typeof (T);
                foreach (var field in t.GetFields().Where(f => f.IsStatic && f.IsPublic))
                {
                    // The field is static, so the object passed to GetValue is ignored.
                    var fieldValue = field.GetValue(t);
                    if (fieldValue is Enum<T>)
                        values.Add(((Enum<T>)fieldValue).InternalValue);
                }
                knownValues = values;
            }
            return knownValues.Contains(val.InternalValue);
        }

        public override int GetHashCode()
        {
            if (InternalValue == null)
                return 0;
            return InternalValue.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            return obj is Enum<T> && ((Enum<T>) obj).InternalValue == InternalValue;
        }

        public int CompareTo(Enum<T> other)
        {
            // Ordinal comparison; String.Compare orders a null value before any string.
            return String.Compare(InternalValue, other.InternalValue, StringComparison.Ordinal);
        }

        [StableAPI]
        public static readonly Enum<T> Null = new Enum<T>(null);

        public override string ToString()
        {
            return InternalValue;
        }

        [StableAPI]
        public static bool operator ==(Enum<T> se1, Enum<T> se2)
        {
            return se1.InternalValue == se2.InternalValue;
        }

        [StableAPI]
        public static bool operator !=(Enum<T> se1, Enum<T> se2)
        {
            return !(se1 == se2);
        }
    }
    public static class EnumUtils
    {
        public static IEnumerable<T> GetValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        public static T ParseString<T>(string str)
            where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumeration");
            }
            try
            {
                T val;
                // Names match ignoring case; IsDefined then rejects input that parses to a number
                // with no named member.
                if(!string.IsNullOrEmpty(str) && Enum.TryParse(str, true, out val))
                {
                    // Further validate value is a named member of enumeration
                    // Covers case where str is actually an integer value which converts to enum
                    if (Enum.IsDefined(typeof(T), val))
                        return val;
                }
            }
            catch (ArgumentException)
            {
                // Do nothing, we want to drop through to return default
            }
            // Null, empty, unparsable or unnamed input all return the first value from
            // Enum.GetValues; an enumeration with no members makes First throw.
            return GetValues<T>().First();
        }
    }
}
