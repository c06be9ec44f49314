/*
 * Keeps process-wide values by key in a thread-safe dictionary; setting a key again replaces its
 * value.
 */
using System.Collections.Concurrent;

namespace mset
{
    /// <summary>
    /// Process-wide values set at start, such as "development".
    /// </summary>
    public static class AppState
    {
        private static readonly ConcurrentDictionary<string, object> values = new ConcurrentDictionary<string, object>();

        public static void SetValue(string key, object value)
        {
            values[key] = value;
        }

        public static T GetValue<T>(string key)
        {
            // A missing key gives default(T), such as null or 0; a stored value of another type
            // makes the cast throw InvalidCastException.
            return values.TryGetValue(key, out object value) ? (T)value : default(T);
        }
    }
}
