using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable CS1591  // ignore missing XML on Extension Methods
namespace Sollavo.Util.Extensions
{
    /// <summary>
    /// Small value and sequence helpers, all exposed as extension methods.
    /// </summary>
    public static class TypeExtensions
    {
        private const int FLOAT_PRECISION_DIGITS = 7;

        /// <summary>
        /// Counts the decimal digits of the magnitude, so the sign is ignored. For example, 12345
        /// gives floor(4.09 + 1) = 5, and -42 gives 2. Math.Abs throws OverflowException for
        /// int.MinValue.
        /// </summary>
        public static int NumOfDigits(this int value)
        {
            // Log10(0) is negative infinity, so zero has to be answered before the formula runs.
            if (value == 0)
            {
                return 1;
            }

            return (int)Math.Floor(Math.Log10(Math.Abs(value)) + 1);
        }
        /// <summary>
        /// Checks if an object lies between two given values.
        /// </summary>
        /// <param name="source">Source object to be checked against.</param>
        /// <param name="a">value a.</param>
        /// <param name="b">value b.</param>
        /// <param name="inclusive">set to non-inclusive will not compare the edges</param>
        /// <returns>true if the given object lies betwen a and b.</returns>
        public static bool Between<T>(this T source, T a, T b, bool inclusive = true) where T : IComparable<T>
        {
            // a is the lower bound and b the upper bound. With them reversed the result is always
            // false: 5.Between(10, 1) is false, while 5.Between(1, 10) is true.
            return inclusive ? source.CompareTo(a) >= 0 && source.CompareTo(b) <= 0
                              : source.CompareTo(a) > 0 && source.CompareTo(b) < 0;
        }


        /// <summary>
        /// Float truncation method
        /// </summary>
        /// <param name="value">float value to truncate</param>
        /// <param name="digits">number of digits to suppress - must be positive</param>
        /// <returns>the truncated float</returns>
        public static float Truncate(this float value, int digits)
        {
            // A negative digit count returns the value untouched instead of scaling by a fraction.
            if (digits < 0)
            {
                return value;
            }

            // Scaling, truncating and scaling back cuts toward zero, not down. For example, 3.789f
            // with 2 digits gives 378.9, then 378, then 3.78, and -3.789f gives -3.78. The last
            // cast to float may not hold the decimal exactly.
            double pow = Math.Pow(10.0, (double)digits);
            return (float)(Math.Truncate(pow * value) / pow);
        }


        /// <summary>
        ///  Calculates the precision for a value where the arbitary precision is 7 digits
        /// </summary>
        public static int GetDecimalDigits(this float value)
        {
            // Splits the 7 significant float digits between the integer part and the decimals. For
            // example, 123.45f has 3 integer digits and so gets 4 decimals. A value below 1 counts
            // as 1 integer digit and gets 6 decimals. Seven or more integer digits give 0.
            int digits = TypeExtensions.NumOfDigits((int)value.Truncate(0));
            if (digits < FLOAT_PRECISION_DIGITS)
            {
                return FLOAT_PRECISION_DIGITS - digits;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns a rounded value. This is needed because of .Net internal decimal/float
        /// precision issues when rounding to ToString doesn't work as intended because
        /// the (string)Application.CurrentCulture.NumberFormat is broken.
        /// </summary>
        /// <param name="value">the value to round</param>
        /// <param name="digits">the number of decimal places; a negative value returns the value unchanged</param>
        /// <returns>The rounded value specified in the digits parameter</returns>
        public static float Round(this float value, int digits)
        {
            // A negative digit count returns the value unchanged. Math.Round(double, int) throws
            // ArgumentOutOfRangeException for more than 15 digits.
            if (digits < 0)
            {
                return value;
            }

            // Math.Round rounds midpoints to even by default, so 0.125f rounded to 2 digits gives
            // 0.12, not 0.13.
            return (float)Math.Round(value, digits);
        }

        #region Sequence Operations
        /// <summary>
        /// Appends a single item onto the end of an <see cref="IEnumerable&lt;T&gt;"/> collection.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="head">The <see cref="IEnumerable&lt;T&gt;"/> input sequence.</param>
        /// <param name="tailElement">The single item to append to the input sequence.</param>
        /// <returns>An <see cref="IEnumerable&lt;T&gt;"/> consisting of the input sequence items with <paramref name="tailElement"/>
        ///  appended on the end.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="head"/> is null.</exception>
        /// <example>
        ///     var items = new[] { "bar", "baz" };
        ///     var res = items.Append("foo");  // res = bar, baz, foo
        /// </example>        
        public static IEnumerable<T> Append<T>(this IEnumerable<T> head, T tailElement)
        {
            // The check sits outside the iterator so that a null collection throws at the call
            // rather than on first enumeration.
            if (head == null)
            {
                throw new ArgumentNullException("Collection is null.");
            }

            return ConcatenateToIterator(tailElement, head, false);
        }

        /// <summary>
        /// Prepends a single item onto the start of an <see cref="IEnumerable&lt;T&gt;"/> collection.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="tail">The <see cref="IEnumerable&lt;T&gt;"/> input sequence.</param>
        /// <param name="headElement">The value to prepend to the input sequence.</param>
        /// <returns>An <see cref="IEnumerable&lt;T&gt;"/> consisting of the input sequence items with <paramref name="headElement"/>
        /// prepended on the start.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="tail"/> is null.</exception>        
        /// <example>
        ///     var items = new[] { "bar", "baz" };
        ///     var res = items.Prepend("foo");  // res = foo, bar, baz
        /// </example>  
        public static IEnumerable<T> Prepend<T>(this IEnumerable<T> tail, T headElement)
        {
            if (tail == null)
            {
                throw new ArgumentNullException("Collection to be made tail is null.");
            }

            return ConcatenateToIterator(headElement, tail, true);
        }

        /// <summary>
        /// Generates an <see cref="IEnumerable&lt;T&gt;"/> consisting of the contents of a source <see cref="IEnumerable&lt;T&gt;"/> with a single 
        /// extra element inserted either at the start (if <paramref name="insertAtStart"/> is true),
        /// or at the end (if <paramref name="insertAtStart"/> is false).
        /// Enables the Prepend and Append operations.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="extraElement">The item to be added.</param>
        /// <param name="source">The source <see cref="IEnumerable&lt;T&gt;"/>.</param>
        /// <param name="insertAtStart">Specify where to add the item.</param>
        /// <returns>An <see cref="IEnumerable&lt;T&gt;"/> consisting of <paramref name="source"/> plus <paramref name="extraElement"/>.</returns>
        private static IEnumerable<T> ConcatenateToIterator<T>(T extraElement, IEnumerable<T> source,
                                                                        bool insertAtStart)
        {
            // Lazy. The source is read again on every enumeration of the result, so later changes
            // to it show up.
            if (insertAtStart)
            {
                yield return extraElement;
            }

            foreach (T item in source)
            {
                yield return item;
            }

            if (!insertAtStart)
            {
                yield return extraElement;
            }
        }

        /// <summary>
        /// Determines whether or not a sequence is empty.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="source">The <see cref="IEnumerable&lt;T&gt;"/> to check.</param>
        /// <returns>True if the sequence is empty, false if it contains one or more elements.</returns>
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            // Any stops at the first element, so a long or infinite sequence is not walked. A null
            // source throws ArgumentNullException.
            return !source.Any();
        }
        #endregion

        #region In Extensions
        /// <summary>
        /// ex. float margin.In(0.1f, 0.0f);
        /// </summary>
        public static bool In<T>(this T value, params T[] values)
        {
            // A null list means "not in" rather than an error. Matching uses the default equality
            // comparer for T.
            if (values == null)
            {
                return false;
            }

            if (values.Contains(value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Contains may walk the whole sequence, and it runs the sequence again on each call.
        /// </summary>
        public static bool In<T>(this T value, IEnumerable<T> values)
        {
            if (values == null)
            {
                return false;
            }

            if (values.Contains(value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Because In treats a null list as false, NotIn is true for a null list.
        /// </summary>
        public static bool NotIn<T>(this T value, params T[] values)
        {
            return !value.In(values);
        }

        public static bool NotIn<T>(this T value, IEnumerable<T> values)
        {
            return !value.In(values);
        }

        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }

        #endregion
    }
}
#pragma warning restore CS1591  // ignore missing XML documentation
