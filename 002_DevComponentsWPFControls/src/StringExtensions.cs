using System;
using System.Linq;
using System.Globalization;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Contains extensions to the string class.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returns whether the given string can be successfully converted to a number.  Uses current culture.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="integer">
        /// Specifies whether the number must be an integer (true) or not (false)
        /// </param>
        /// <returns>
        /// True if the string can be converted to a number, otherwise false.
        /// </returns>
        public static bool IsNumber(this string str, bool integer = false)
        {
            // First check if the str is null or empty
            if (String.IsNullOrEmpty(str))
            {
                // Null and empty are never numbers, whatever the integer flag.
                return false;
            }

            // Use the current culture
            NumberStyles styles = integer ?
                NumberStyles.Integer : // Integers
                NumberStyles.Any; // Floating Point Numbers

            // Both modes parse as double, so the integer flag only restricts the allowed styles
            // (no decimal point or thousands separators); it does not enforce an integral range
            // such as Int32.
            double value;
            // Uses the UI culture rather than the formatting culture, so "1,5" passes under a
            // culture whose decimal separator is a comma.
            return double.TryParse(str, styles, CultureInfo.CurrentUICulture, out value);
        }

        /// <summary>
        /// Returns whether a string can be converted to a number of the given number type.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="numberType">
        /// The type of the number to check. 
        /// <para>If the numberType is not a valid Number type an ArgumentException is thrown</para>
        /// <para>If the numberType is null, it will check for any floating point number using the current
        /// culture, for backwards compatibility.</para>
        /// <para> If the numberType is a Nullable number
        /// type then it will check if it is a valid number of the base type and not null.</para>
        /// </param>
        /// <returns></returns>
        public static bool IsNumber(this string str, Type numberType)
        {
            // First check if the str is null or empty
            if (String.IsNullOrEmpty(str))
            {
                // Empty text is rejected before the type check, so an invalid number type with
                // empty text returns false instead of throwing.
                return false;
            }

            // Handle null, for backwards compatibility
            if (numberType == null)
            {
                // A null type keeps the older behaviour: any floating point number in the UI
                // culture.
                return IsNumber(str, false);
            }

            // Handle nullable number types.
            if (numberType.IsNullable())
            {
                // A nullable number type is checked as its underlying type; empty text was already
                // rejected above, so null is never reported as valid here.
                numberType = Nullable.GetUnderlyingType(numberType);
            }

            // Char, Boolean, DateTime, String and Object type codes fall through to the
            // ArgumentException below.
            TypeCode typeCode = Type.GetTypeCode(numberType);

            switch (typeCode)
            {
                case TypeCode.Byte:
                    {
                        byte result;
                        // The integer and Single cases use the default overloads, so they parse
                        // with the current culture and default styles, unlike Decimal and Double
                        // which use NumberStyles.Any with the UI culture.
                        return Byte.TryParse(str, out result);
                    }
                case TypeCode.Decimal:
                    {
                        decimal result;
                        return Decimal.TryParse(str, NumberStyles.Any, CultureInfo.CurrentUICulture, out result);
                    }
                case TypeCode.Double:
                    {
                        double result;
                        return Double.TryParse(str, NumberStyles.Any, CultureInfo.CurrentUICulture, out result);
                    }
                case TypeCode.Int16:
                    {
                        short result;
                        return Int16.TryParse(str, out result);
                    }
                case TypeCode.Int32:
                    {
                        int result;
                        return Int32.TryParse(str, out result);
                    }
                case TypeCode.Int64:
                    {
                        long result;
                        return Int64.TryParse(str, out result);
                    }
                case TypeCode.SByte:
                    {
                        sbyte result;
                        return SByte.TryParse(str, out result);
                    }
                case TypeCode.Single:
                    {
                        float result;
                        return Single.TryParse(str, out result);
                    }
                case TypeCode.UInt16:
                    {
                        ushort result;
                        return UInt16.TryParse(str, out result);
                    }
                case TypeCode.UInt32:
                    {
                        uint result;
                        return UInt32.TryParse(str, out result);
                    }
                case TypeCode.UInt64:
                    {
                        ulong result;
                        return UInt64.TryParse(str, out result);
                    }
                default:
                    // Not a valid number type
                    throw new ArgumentException(String.Format("{0} is not a valid number type.", numberType));
            }
        }

        /// <summary>
        /// Converts this string to a number.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="str"></param>
        /// <returns>A converted value, or null/default if it was unable to be converted (e.g. wasn't a valid number)</returns>
        public static T ToNumber<T>(this string str)
        {
            // Returns null on failure, in which case default(T) is returned.
            object val = ToNumber(str, typeof(T));

            if (val == null)
            {
                return default(T);
            }

            return (T)val;
        }

        /// <summary>
        /// Converts this string to a number of the specified number type.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="numberType">
        /// The type of number to convert to. If this value is null, it will default to double (typeof(double)).
        /// If the specified type is not a valid number type then an ArgumentException will be thrown.
        /// </param>
        /// <returns>A converted value, or null if it was unable to be converted (e.g. wasn't a valid number)</returns>
        public static object ToNumber(this string str, Type numberType)
        {
            // A null type falls back to double, so the result is then a boxed double or null.
            if (numberType == null)
            {
                // Default to a double
                numberType = typeof(double);
            }
            else if (numberType.IsNullable())
            {
                // Only for nullable types is empty text a valid answer (null); for plain number
                // types empty text just fails to parse and also yields null.
                if (String.IsNullOrEmpty(str))
                {
                    return null;
                }

                numberType = Nullable.GetUnderlyingType(numberType);
            }

            // Any type code not listed below, including String, throws ArgumentException even when
            // the text is empty.
            TypeCode typeCode = Type.GetTypeCode(numberType);

            switch (typeCode)
            {
                case TypeCode.Byte:
                    {
                        byte result;
                        if (Byte.TryParse(str, out result))
                        {
                            return result;
                        }
                        break;
                    }
                case TypeCode.Decimal:
                    {
                        decimal result;
                        if (Decimal.TryParse(str, NumberStyles.Any, CultureInfo.CurrentUICulture, out result))
                        {
                            return result;
                        }
                        break;
                    }
                case TypeCode.Double:
                    {
                        double result;
                        if (Double.TryParse(str, NumberStyles.Any, CultureInfo.CurrentUICulture, out result))
                        {
                            return result;
                        }
                        break;
                    }
                case TypeCode.Int16:
                    {
                        short result;
                        if (Int16.TryParse(str, out result))
                        {
                            return result;
                        }
                        break;
                    }
                case TypeCode.Int32:
                    {
                        int result;
                        if (Int32.TryParse(str, out result))
                        {
                            return result;
                        }
                        break;
                    }
                case TypeCode.Int64:
                    {
                        long result;
                        if (Int64.TryParse(str, out result))
                        {
                            return result;
                        }
                        break;
                    }
                case TypeCode.SByte:
                    {
                        sbyte result;
                        if (SByte.TryParse(str, out result))
                        {
                            return result;
                        }
                        break;
                    }
                case TypeCode.Single:
                    {
                        float result;
                        // Single uses the default culture and styles, so "1,5" can fail here while
                        // Double accepts it under a comma-decimal UI culture.
                        if (Single.TryParse(str, out result))
                        {
                            return result;
                        }
                        break;
                    }
                case TypeCode.UInt16:
                    {
                        ushort result;
                        if (UInt16.TryParse(str, out result))
                        {
                            return result;
                        }
                        break;
                    }
                case TypeCode.UInt32:
                    {
                        uint result;
                        if (UInt32.TryParse(str, out result))
                        {
                            return result;
                        }
                        break;
                    }
                case TypeCode.UInt64:
                    {
                        ulong result;
                        if (UInt64.TryParse(str, out result))
                        {
                            return result;
                        }
                        break;
                    }
                default:
                    // Not a valid number type
                    throw new ArgumentException(String.Format("{0} is not a valid number type.", numberType));
            }

            // Wasn't a valid number
            return null;
        }
    }
}
