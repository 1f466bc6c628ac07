/*
 * Reads typed values out of parsed JSON. Every read starts from GetObject, which treats a missing
 * key, a null value, a null key and a null dictionary alike. The plain reads then test the type
 * and fall back to the caller's default. The OrThrow reads go through GetOrThrow and raise
 * KeyNotFoundException when the value is absent and InvalidCastException when its type is wrong.
 * Numbers are converted by TryToInt and lists by TryToList, so the plain and OrThrow reads accept
 * the same values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Wellezo.Core.Util
{
    /// <summary>
    /// Typed reads from parsed JSON objects (Json.Deserialize gives Dictionary, List of object,
    /// string, long, double and bool). The plain and OrDefault reads give the default for a missing
    /// key, a value of another type or a null dictionary; the OrThrow reads throw instead.
    /// </summary>
    public static class CollectionsUtil
    {
        public static object GetObject(this IDictionary<string, object> dict, string key, object defaultValue = null)
        {
            object value;
            // A key that is present with a null value, as JSON null gives, is treated like a
            // missing key and also yields defaultValue.
            if (dict == null || key == null || !dict.TryGetValue(key, out value) || value == null)
            {
                return defaultValue;
            }
            return value;
        }

        public static string GetString(this IDictionary<string, object> dict, string key, string defaultValue = null)
        {
            // GetObject is called without the default so that a present value that is not a
            // string, e.g. a number, also ends in defaultValue.
            return GetObject(dict, key) as string ?? defaultValue;
        }

        public static int GetInt(this IDictionary<string, object> dict, string key, int defaultValue = 0)
        {
            int result;
            // Accepts an int, an in-range long, a whole double or a numeric string; e.g. 42L gives
            // 42 and 3.0 gives 3, while 3.5 and 3000000000L give defaultValue.
            return TryToInt(GetObject(dict, key), out result) ? result : defaultValue;
        }

        public static bool GetBool(this IDictionary<string, object> dict, string key, bool defaultValue = false)
        {
            object value = GetObject(dict, key);
            // Only a real bool counts; the string "true" or the number 1 gives defaultValue.
            return value is bool ? (bool)value : defaultValue;
        }

        public static Dictionary<string, object> GetDictionary(this IDictionary<string, object> dict, string key)
        {
            // Only the concrete Dictionary<string, object> type matches; another IDictionary or a
            // value that is not an object gives null.
            return GetObject(dict, key) as Dictionary<string, object>;
        }

        public static Dictionary<string, object> GetDictionaryOrDefault(this IDictionary<string, object> dict, string key)
        {
            // Same result as GetDictionary: null when the value is missing or not an object.
            return GetDictionary(dict, key);
        }

        /// <summary>
        /// The list when every element is a T, else null.
        /// </summary>
        public static List<T> GetListOrDefault<T>(this IDictionary<string, object> dict, string key)
        {
            List<T> list;
            // Elements are not converted: a parsed [1, 2] holds longs, so T = long succeeds and T
            // = int gives null.
            return TryToList(GetObject(dict, key), out list) ? list : null;
        }

        public static string GetStringOrThrow(this IDictionary<string, object> dict, string key)
        {
            object value = GetOrThrow(dict, key);
            if (!(value is string))
            {
                // A present value of another type throws InvalidCastException, not the
                // KeyNotFoundException that a missing key gets.
                throw new InvalidCastException("The value of '" + key + "' is not a string.");
            }
            return (string)value;
        }

        public static int GetIntOrThrow(this IDictionary<string, object> dict, string key)
        {
            int result;
            // Uses the same conversions as GetInt, so "17" or 17.0 is accepted here too.
            if (!TryToInt(GetOrThrow(dict, key), out result))
            {
                throw new InvalidCastException("The value of '" + key + "' is not an int.");
            }
            return result;
        }

        public static bool GetBoolOrThrow(this IDictionary<string, object> dict, string key)
        {
            object value = GetOrThrow(dict, key);
            if (!(value is bool))
            {
                throw new InvalidCastException("The value of '" + key + "' is not a bool.");
            }
            return (bool)value;
        }

        public static Dictionary<string, object> GetDictionaryOrThrow(this IDictionary<string, object> dict, string key)
        {
            var value = GetOrThrow(dict, key) as Dictionary<string, object>;
            if (value == null)
            {
                throw new InvalidCastException("The value of '" + key + "' is not an object.");
            }
            return value;
        }

        public static List<T> GetListOrThrow<T>(this IDictionary<string, object> dict, string key)
        {
            List<T> list;
            if (!TryToList(GetOrThrow(dict, key), out list))
            {
                throw new InvalidCastException("The value of '" + key + "' is not a list of " + typeof(T).Name + ".");
            }
            return list;
        }

        /// <summary>
        /// Calls action for each entry whose value is a T; other entries and a null dictionary are
        /// skipped.
        /// </summary>
        public static void SafeForEach<T>(this IDictionary<string, object> dict, Action<string, T> action)
        {
            if (dict == null)
            {
                return;
            }
            foreach (var pair in dict)
            {
                // A null value is never a T, so entries holding JSON null are skipped.
                if (pair.Value is T)
                {
                    action(pair.Key, (T)pair.Value);
                }
            }
        }

        /// <summary>
        /// Calls action for each element that is a T; other elements and a null list are skipped.
        /// </summary>
        public static void SafeForEach<T>(this IEnumerable list, Action<T> action)
        {
            if (list == null)
            {
                return;
            }
            foreach (object item in list)
            {
                if (item is T)
                {
                    action((T)item);
                }
            }
        }

        private static object GetOrThrow(IDictionary<string, object> dict, string key)
        {
            // A null dictionary, a null key and a JSON null all arrive here as null and are
            // reported as missing.
            object value = GetObject(dict, key);
            if (value == null)
            {
                throw new KeyNotFoundException("The JSON object has no value for '" + key + "'.");
            }
            return value;
        }

        private static bool TryToInt(object value, out int result)
        {
            result = 0;
            if (value is int)
            {
                result = (int)value;
                return true;
            }
            // A long outside int's range fails rather than wrapping; e.g. 3000000000 is refused.
            if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
            {
                result = (int)(long)value;
                return true;
            }
            // The double must be whole and within int's magnitude; NaN fails the Floor comparison
            // and the infinities fail the Abs bound.
            if (value is double && Math.Floor((double)value) == (double)value && Math.Abs((double)value) <= int.MaxValue)
            {
                result = (int)(double)value;
                return true;
            }
            // Integer style with the invariant culture accepts surrounding whitespace and a
            // leading sign, e.g. " -5 ", but not "1.0" or "1,000".
            return value is string && int.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
        }

        private static bool TryToList<T>(object value, out List<T> result)
        {
            // A value that is already a List<T> is returned as the same instance, so changes made
            // through the result also change the parsed object.
            result = value as List<T>;
            if (result != null)
            {
                return true;
            }
            var items = value as IList;
            if (items == null)
            {
                return false;
            }
            result = new List<T>(items.Count);
            foreach (object item in items)
            {
                // One element of another type, or a null element, rejects the whole list; e.g.
                // ["a", 1] with T = string gives false.
                if (!(item is T))
                {
                    result = null;
                    return false;
                }
                result.Add((T)item);
            }
            return true;
        }
    }
}
