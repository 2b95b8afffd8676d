/*
 * Converts strings to enum values and maps enum values to display text. ToEnumNullable returns
 * null instead of throwing for empty or unknown input, while ToEnum lets Enum.Parse throw.
 * Description reads a value's DescriptionAttribute once through reflection and keeps the result in
 * a static two-level cache, keyed first by enum type and then by value, so later calls for the
 * same value skip reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Common.Extensions
{
    public static class EnumerationExtensions
    {
        /// <summary>
        /// The outer key is the enum type and the inner key is the boxed value; entries are only
        /// ever added, never removed.
        /// </summary>
        private static Dictionary<Type, Dictionary<Enum, String>> EnumDescriptionStorage = new Dictionary<Type, Dictionary<Enum, string>>();

        /// <summary>
        /// TEnumType must be an enum type, because the struct constraint alone does not enforce
        /// that and the Enum methods below reject other types.
        /// </summary>
        public static TEnumType? ToEnumNullable<TEnumType>(this string value)
            where TEnumType : struct
        {
            if (String.IsNullOrEmpty(value))
                return null;

            int int_val;
            // A numeric string is accepted only when that number is a defined member, so "2"
            // parses for an enum with a member equal to 2; "7" with no such member falls through,
            // and the name check below rejects it and returns null.
            if (int.TryParse(value, out int_val) && Enum.IsDefined(typeof(TEnumType), int_val))
                return (TEnumType)Enum.Parse(typeof(TEnumType), value);

            // Name lookup is exact and case-sensitive, so "red" does not match a member named Red.
            if (!Enum.IsDefined(typeof(TEnumType), value))
                return null;

            return (TEnumType)Enum.Parse(typeof(TEnumType), value);
        }
        public static TEnumType ToEnum<TEnumType>(this string value)
            where TEnumType : struct
        {
            // Enum.Parse throws for null, empty or unknown text rather than returning a default.
            return (TEnumType)Enum.Parse(typeof(TEnumType), value);
        }
        public static String Description(this Enum e)
        {
            if (e == null) return String.Empty;

            Dictionary<Enum, string> nameStorage;
            if (!EnumDescriptionStorage.TryGetValue(e.GetType(), out nameStorage))
            {
                //Add empty dictionary for enum of type e
                EnumDescriptionStorage[e.GetType()] = nameStorage = new Dictionary<Enum, string>();
            }
            string description;
            if (!nameStorage.TryGetValue(e, out description))
            {
                object[] attrs = e.GetType().GetField(e.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false);

                // Without a DescriptionAttribute, or for a value that is no single member (combined
                // flags, an undefined number), the value's text is used as the description.
                if (attrs == null || !attrs.Any())
                    description = e.ToString();
                else
                    description = ((DescriptionAttribute)attrs[0]).Description;

                // This writes into the same inner dictionary that nameStorage refers to.
                EnumDescriptionStorage[e.GetType()][e] = description;
            }

            return description;
        }
    }
}
