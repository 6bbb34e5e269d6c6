namespace Sollavo.Util.Enums
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Xml.Serialization;


    /// <summary>
    /// very quick implentation of an enum parser w/o need of namespace of type "string enum"
    /// </summary>
    /// <typeparam name="T">Enum type</typeparam>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1000")]
    public class EnumParser<T> where T : struct
    {
        /// <summary>
        /// Static fields are per closed generic type, so each enum T gets its own map. Names match
        /// case-insensitively.
        /// </summary>
        static Dictionary<string, T> s_mapping;

        static void checkMapping()
        {
            if (s_mapping == null)
            {
                Type enumtype = typeof(T);
                Sollavo.Util.Locking.Lock.getLock(enumtype);
                // releaseLock sits in finally so it runs even when building the map throws.
                try
                {
                    if (s_mapping == null)
                    {
                        // The map is filled before it is published, so no other thread sees it
                        // half built.
                        Dictionary<string, T> mapping = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
                        foreach (string enumName in Enum.GetNames(enumtype))
                        {
                            // Every member name is a key, also where two members share a value;
                            // of names that differ only in case, the last wins. Only names are
                            // keys, so numeric strings never match. A non-enum T makes GetNames
                            // throw.
                            mapping[enumName] = (T)Enum.Parse(enumtype, enumName);
                        }
                        s_mapping = mapping;
                    }

                }
                finally
                {
                    Sollavo.Util.Locking.Lock.releaseLock(enumtype);
                }
            }

        }

        ///<summary>
        /// Parses a string value to an enumeration value.
        ///</summary>
        ///<remarks> This method loads the enum identifiers into memory on the first invocation
        /// and caches them.
        ///</remarks>
        public static T Parse(string value)
        {
            checkMapping();
            // An unknown name throws KeyNotFoundException, and null throws ArgumentNullException.
            return s_mapping[value];
        }

        ///<summary>
        /// Attempts to parse a string value to an enumeration value.
        ///</summary>
        ///<remarks> Attempts to do the same as Parse but doesn't throw an exception resulting
        /// in significantly better performance in cases where a test operation may fail
        /// dozens or hundreds of times within a loop operation.
        /// The pattern below would be a preferable best practice:
        ///  SomeEnum enumVal;
        ///  string strVal;
        ///  if (SomeEnums.TryParse(strVal, out enumVal))
        ///  {
        ///    // use the parsed enum
        /// } else
        ///  {
        ///    // handle the failed parse
        ///  }
        ///
        ///</remarks>
        public static bool TryParse(string value, out T enumValue)
        {
            checkMapping();
            // On failure enumValue is default(T). A null value still throws ArgumentNullException.
            return s_mapping.TryGetValue(value, out enumValue);
        }

    }

    /// <summary>
    /// Utility class for dealing with Enumerations
    /// </summary>
    [Serializable]
    public static class EnumUtil
    {
        #region Methods
        /// <summary>
        /// Returns the enumerated value description that has been
        /// registered with the attribute
        /// </summary>
        public static string GetEnumDesc(Enum enumValue)
        {
            // Asking for the base attribute type also returns this library's derived
            // DescriptionAttribute.
            System.ComponentModel.DescriptionAttribute[] attArray = (System.ComponentModel.DescriptionAttribute[])enumValue.GetType().GetField(enumValue.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute),
            false);

            try
            {
                if (attArray.Length > 0)
                {
                    // A single description is returned whatever its ordinal.
                    if (attArray.Length == 1)
                    {
                        return attArray[0].Description;
                    }
                    else
                    {
                        int lowestOrdinal = int.MaxValue;
                        DescriptionAttribute value = null;
                        foreach (DescriptionAttribute att in attArray)
                        {
                            if (att.Ordinal <= lowestOrdinal)
                            {
                                value = att;
                                lowestOrdinal = att.Ordinal;
                            }
                        }
                        if (value != null)
                        {
                            return value.Description;
                        }
                    }
                }
            }
            catch { }

            // With no usable description, the member name is returned.
            return enumValue.ToString();
        }

        /// <summary>
        /// A single description wins regardless of ordinal. With several, the first whose ordinal
        /// matches wins, and with none matching the member name is returned.
        /// </summary>
        public static string GetEnumDesc(Enum enumValue, int ordinal)
        {
            DescriptionAttribute[] attArray = (DescriptionAttribute[])enumValue.GetType().GetField(enumValue.ToString()).GetCustomAttributes(typeof(DescriptionAttribute),
            false);

            try
            {
                if (attArray.Length > 0)
                {
                    if (attArray.Length == 1)
                    {
                        return attArray[0].Description;
                    }
                    else
                    {
                        foreach (DescriptionAttribute att in attArray)
                        {
                            if (att.Ordinal == ordinal)
                            {
                                return att.Description;
                            }
                        }

                    }
                }
            }
            catch { }

            return enumValue.ToString();
        }
        /// <summary>
        /// Returns the enumerated value with the matching description
        /// </summary>
        public static T GetEnumValue<T>(string description) where T : struct
        {
            // Linear scan in GetValues order using case-sensitive Equals, so the first match wins.
            // No match, including a null description, returns default(T), the zero value, which
            // cannot be told apart from a real match on zero.
            Type enumType = typeof(T);

            // The struct constraint admits any value type, so non-enums are rejected here at run
            // time.
            if (enumType.BaseType != typeof(System.Enum))
            {
                throw new ArgumentException("T must be of type System.Enum");
            }

            Array enumValArray = Enum.GetValues(enumType);

            foreach (Enum val in enumValArray)
            {
                if (GetEnumDesc(val).Equals(description))
                {
                    return (T)(object)val;
                }
            }

            return default(T);
        }

        public static T GetEnumValue<T>(string description, int ordinal) where T : struct
        {
            Type enumType = typeof(T);

            if (enumType.BaseType != typeof(System.Enum))
            {
                throw new ArgumentException("T must be of type System.Enum");
            }

            Array enumValArray = Enum.GetValues(enumType);

            foreach (Enum val in enumValArray)
            {
                if (GetEnumDesc(val, ordinal).Equals(description))
                {
                    return (T)(object)val;
                }
            }

            return default(T);
        }

        #endregion

    }

    /// <summary>
    /// An enhanced form of DescriptionAttribute that includes ordinality
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class DescriptionAttribute : System.ComponentModel.DescriptionAttribute
    {
        /// <summary>
        /// AllowMultiple lets one member carry one description per ordinal. The one-argument
        /// constructor uses ordinal -1.
        /// </summary>
        private int m_ordinal;

        public override string Description
        {
            get
            {
                return base.Description;
            }

        }
        public DescriptionAttribute(string description) : this(description, -1)
        {

        }
        public DescriptionAttribute(string description, int ordinal) : base(description)
        {
            m_ordinal = ordinal;
        }
        public int Ordinal
        {
            get { return m_ordinal; }
        }
    }
}
