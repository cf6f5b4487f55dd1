using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EVDEVAN.Core
{
    /// <summary>
    /// Extension helpers shared across the library. Several of them throw on a null receiver,
    /// because they dereference it without checking.
    /// </summary>
    public static class ExtensionClass
    {
        /// <summary>
        ///     A TArray extension method that query if 'targetArray' equals the given array.
        /// </summary>
        /// <typeparam name="TArray">Type of the array elements.</typeparam>
        /// <param name="targetArray">Source for the destinationArray.</param>
        /// <param name="destinationArray">Array to match against.</param>
        /// <returns>true if the destinationArray matches the targetArray exactly, false if not.</returns>
        /// <example>
        ///     <code>
        /// var target = new int[] { 1, 2, 3 };
        /// var source = new int[] { 1, 2, 3 };
        /// var result = target.Equals(source); //true
        /// 
        /// var target = new int[] { 1, 2, 3 };
        /// var source = new int[] { 3, 3, 3 };
        /// var result = target.Equals(source); //false
        /// </code>
        /// </example>
        public static Boolean Equals<TArray>(this TArray[] targetArray, TArray[] destinationArray)
        {
            // An instance call such as target.Equals(source) binds to object.Equals, which
            // compares references. This overload only runs when called statically or with an
            // explicit type argument.
            Boolean result;

            // Two nulls, or the same array twice, count as equal. One null against a non-null
            // array never does.
            if (targetArray == destinationArray) //compare references
                result = true;

            else if (targetArray == null || destinationArray == null) //null checks
                result = false;
            
            else if (targetArray.Length != destinationArray.Length) //length attribute
                result = false;

            else //equality of sequence
                result = targetArray.SequenceEqual(destinationArray);

            return result;
        }

        /// <summary>
        ///     A Dictionary&lt;TKey,TValue&gt; extension method that removes the first entry whose value matches 'target'.
        /// </summary>
        /// <typeparam name="TKey">Type of the key.</typeparam>
        /// <typeparam name="TValue">Type of the value.</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="target">The target to match in the dictionary.</param>
        /// <returns>
        ///     true if an entry with a value that matches the target was removed, false if not.
        /// </returns>
        public static Boolean Remove<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TValue target)
        {
            // Only the first matching entry is removed, even if other keys hold an equal value.
            Boolean result = false;
            // This lock only excludes other code that locks the same dictionary instance.
            lock (dictionary)
            {
                foreach (var item in dictionary)
                {
                    // object.Equals handles a null value or a null target without throwing. It
                    // uses the value type's own Equals.
                    if (object.Equals(item.Value, target))
                    {
                        // Removing an entry invalidates the running enumerator, so the loop must
                        // stop right after this call.
                        dictionary.Remove(item.Key);
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        ///     An IEnumerable&lt;TInput&gt; extension method that iterate each of the items in the collection.
        /// </summary>
        /// <typeparam name="TInput">Type of the input collection items.</typeparam>
        /// <typeparam name="TResult">Type of the results.</typeparam>
        /// <param name="items">The  items.</param>
        /// <param name="conversion">The conversion.</param>
        /// <returns>An enumerator that allows foreach to be used to process... this collection, over the item of conversion type.</returns>
        /// <example>
        ///     <code>
        /// var items = new [] { "one", "two", "three" };
        /// positions = items.Convert&lt;string, Int32&gt;( s => s.Length);
        /// //position = 3,3,5
        /// 
        /// var items = new[] { 1, 2, 3 };
        /// var conversion = items.Convert&lt;int, int&gt;(c => c + 1);
        /// //conversion =  2,3,4
        /// 
        /// conversion = items.Convert&lt;int, int&gt;(c => c*2);
        /// //conversion =  2,4,6
        /// 
        /// conversion = items.Convert&lt;int, int&gt;(c => c >= 2 ? c : c * 4);
        /// //conversion =  4,2,3
        /// </code>
        /// </example>
        public static IEnumerable<TResult> Convert<TInput, TResult>(this IEnumerable<TInput> items,
                                                                    Func<TInput, TResult> conversion)
        {
            // Evaluation is deferred. Nothing runs until the result is enumerated, and every
            // enumeration calls conversion again. A null items source throws on the first
            // MoveNext, not at the call.
            foreach (var item in items)
            {
                yield return conversion(item);
            }
        }

        /// <summary>
        ///     An IEnumerable&lt;T&gt; extension method that execute a foreach action over the items.
        /// </summary>
        /// <typeparam name="T">Generic type parameter.</typeparam>
        /// <param name="items">.</param>
        /// <param name="action">The action.</param>
        /// <example>
        ///     <code>
        /// var items = new[] { 4, 2, 3 };
        /// var result = new StringBuilder();
        /// items.ForEach( i => result.AppendLine(i.ToString());
        /// 
        /// results = "4\r\n2\r\n3\r\n;
        /// </code>
        /// </example>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            // Unlike Convert, this runs eagerly and walks the whole sequence at once. An exception
            // from action stops the walk at that item.
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>
        ///     A string extension method that assert that the target string contains the given char in exactly the given
        ///     string comparison type.
        /// </summary>
        /// <param name="targetString">The 'this' parameter.</param>
        /// <param name="searchValue">The search value.</param>
        /// <param name="stringComparison">Type of the string comparison.</param>
        /// <returns>true if the target string contains the search target, false if not.</returns>
        /// <example>
        ///     <code>
        /// var targetString = "Sample";
        /// var search = "Sample";
        /// var result = targetString.Contains( search, StringComparison.Ordinal); //true
        /// 
        /// var targetString = "Sample";
        /// var search = "sample";
        /// var result = targetString.Contains(search, StringComparison.Ordinal); //false
        /// 
        /// var targetString = "Sample";
        /// var search = "sample";
        /// var result = targetString.Contains(search, StringComparison.OrdinalIgnoreCase); //true
        /// </code>
        /// </example>
        public static bool Contains(this string targetString, string searchValue, StringComparison stringComparison)
        {
            // An empty searchValue is found at index 0, so the result is true for any non-null
            // target.
            return !(targetString.IndexOf(searchValue, stringComparison) == -1);
        }

        /// <summary>
        ///     A string extension method that determine if 'targetString' is blank.
        /// </summary>
        /// <param name="targetString">The 'this' parameter.</param>
        /// <returns>true if blank, false if not.</returns>
        public static Boolean IsBlank(this String targetString)
        {
            // Only the space character counts. An empty string is blank, because All over no
            // characters is true. "\t" is not blank.
            return ContainsOnly(targetString, ' ');
        }

        /// <summary>
        ///     A string extension method that determine if 'targetString' contains only the given char.
        /// </summary>
        /// <param name="targetString">The 'this' parameter.</param>
        /// <param name="targetChar">The target char.</param>
        /// <returns>true if it contains only that character, false if not.</returns>
        public static Boolean ContainsOnly(this String targetString, Char targetChar)
        {
            return ContainsOnly(targetString, targetChar, StringComparison.CurrentCulture);
        }

        /// <summary>
        ///     A string extension method that determine if 'targetString' contains only the given char.
        /// </summary>
        /// <param name="targetString">The 'this' parameter.</param>
        /// <param name="targetChar">The target char.</param>
        /// <param name="stringComparison">Type of the string comparison.</param>
        /// <returns>true if it contains only that character, false if not.</returns>
        public static Boolean ContainsOnly(this String targetString,
                                           Char targetChar,
                                           StringComparison stringComparison)
        {
            // Each char is compared with the given comparison: "AaA" with 'a' gives true under
            // OrdinalIgnoreCase and false under Ordinal, and "" gives true for any char.
            return targetString.All(c => String.Equals(c.ToString(), targetChar.ToString(), stringComparison));
        }

        /// <summary>
        ///     A byte extension method that queries if 'target' is bit.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="bitNum">The bit num.</param>
        /// <returns>true if bit, false if not.</returns>
        public static Boolean IsBit(this Byte target, Byte bitNum)
        {
            // The result is true when the mask from ByteBitOf and target share any set bit.
            return (EVDEVANMisc.ByteBitOf(bitNum) & target) != 0;
        }

        /// <summary>
        ///     An Int32 extension method that queries if 'target' is bit.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="bitNum">The bit num.</param>
        /// <returns>true if bit, false if not.</returns>
        public static Boolean IsBit(this Int32 target, Byte bitNum)
        {
            return (EVDEVANMisc.IntBitOf(bitNum) & target) != 0;
        }

        /// <summary>
        ///     An object extension method that gets the number of values of an enum.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="enumType">Type of the enum.</param>
        /// <returns>The number of values.</returns>
        public static Int32 GetCount(this object target, Type enumType)
        {
            // Counts every defined member. Aliases with the same numeric value are counted
            // separately.
            return Enum.GetValues(enumType).Length;
        }

        /// <summary>
        ///     An object extension method that gets the first value of an enum.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns>The first value.</returns>
        public static int GetFirstValue(this Enum target)
        {
            var enumType = target.GetType();
            // The cast to Int32[] only succeeds for enums whose underlying type is Int32. Values
            // come back sorted by unsigned magnitude, not declaration order. Example: { A = 5, B =
            // 1 } gives 1. An enum with no members throws IndexOutOfRangeException.
            return ((Int32[]) Enum.GetValues(enumType))[0];
        }

        /// <summary>
        ///     An Enum extension method that gets a friendly name.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns>The friendly name.</returns>
        public static String GetFriendlyName(this Enum target)
        {
            var returnValue = target.ToString();
            // ToString names a field only when the value matches a single member. A combined flags
            // value or an undefined number yields no field, and keeps the ToString text.
            var fieldInfo = target.GetType().GetField(returnValue);
            var descriptionAttribute = fieldInfo == null ? null : (DescriptionAttribute) Attribute.GetCustomAttribute(fieldInfo, typeof (DescriptionAttribute));

            // Members without a DescriptionAttribute fall back to their member name.
            if (descriptionAttribute != null)
            {
                returnValue = descriptionAttribute.Description;
            }

            return returnValue;
        }

        /// <summary>
        ///     An object extension method that gets the last value of an enum.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns>The last value.</returns>
        public static int GetLastValue(this Enum target)
        {
            var enumType = target.GetType();
            var enumvalues = (Int32[])Enum.GetValues(enumType);
            // This uses the same unsigned ordering as GetFirstValue, so a negative member sorts
            // after all positive ones.
            return enumvalues[enumvalues.Length - 1];
        }

        /// <summary>
        ///     A TriStateEnum extension method that converts nullable bool to target enum.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="value">The bool? to convert to enum.</param>
        public static void FromNullableBool(ref this TriStateEnum target, bool? value)
        {
            if (value.HasValue)
            {
                if (value.Value)
                {
                    target = TriStateEnum.On;
                    return;
                }
                target = TriStateEnum.Off;
                return;
            }
            target = TriStateEnum.NotSet;
        }

        /// <summary>
        ///     A TriStateEnum extension method that converts line to the converted value.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns>A Nullable&lt;bool&gt;</returns>
        public static Boolean? ToNullableBool(this TriStateEnum target)
        {
            Boolean? result;
            result = null;
            // NotSet maps to null, On maps to true, and every other value maps to false.
            if (target != TriStateEnum.NotSet)
                result = target == TriStateEnum.On;
            return result;
        }

        /// <summary>
        ///     A TimeSpan extension method that converts.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns>A converted double.</returns>
        public static Double ToStopwatchTicks(this TimeSpan target)
        {
            return Constants.ConvertDateTimeTicksToStopwatchTicks(target.Ticks);
        }
    }
}
