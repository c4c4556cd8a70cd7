/*
 * Extension lookups that return a fallback instead of throwing when a key is null or absent. The
 * string, int and bool helpers all go through the overload that takes a defaultValue.
 */
using System;
using System.Collections.Generic;

namespace LabelCreator.Utils
{
    public static class DictionaryUtils
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.GetValueOrDefault(key, default(TValue));
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            // A null key is caught here because Dictionary's TryGetValue throws
            // ArgumentNullException for a null key.
            if (key == null)
                return defaultValue;
            TValue result;
            if (!dictionary.TryGetValue(key, out result))
                return defaultValue;
            else
                return result;
        }

        /// <summary>
        /// The provider is called only when the fallback is needed, so a costly default is never
        /// built for a key that is found.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> defaultValueProvider)
        {
            if (key == null)
                return defaultValueProvider();
            TValue result;
            if (!dictionary.TryGetValue(key, out result))
                return defaultValueProvider();
            else
                return result;
        }

        public static string GetStringValueOrEmpty(this IDictionary<string, object> dictionary, string key)
        {
            // A stored null also comes back as an empty string, through the null-conditional and
            // the coalescing step.
            return dictionary.GetValueOrDefault(key, (object)string.Empty)?.ToString() ?? string.Empty;
        }

        public static int GetIntValueOrZero(this IDictionary<string, object> dictionary, string key)
        {
            // The cast unboxes the value, so a stored null gives 0, but a stored value of another
            // type, such as a long, throws InvalidCastException.
            return ((int?)dictionary.GetValueOrDefault(key, (object)0)).GetValueOrDefault();
        }

        public static bool GetBoolValueOrFalse(this IDictionary<string, object> dictionary, string key)
        {
            return ((bool?)dictionary.GetValueOrDefault(key, (object)false)).GetValueOrDefault();
        }
    }
}
