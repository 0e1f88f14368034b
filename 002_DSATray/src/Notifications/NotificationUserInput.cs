/*
 * Presents the notification input array as a read-only dictionary without copying it. Every lookup
 * scans the array in order, so with duplicate keys the first match wins. The indexer throws
 * InvalidOperationException for a missing key, while TryGetValue returns false with a null value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DSATray.Notifications;

namespace DSATray.Notifications
{
    public class NotificationUserInput : IReadOnlyDictionary<string, string>
    {
        private NotificationActivator.NOTIFICATION_USER_INPUT_DATA[] _data;

        internal NotificationUserInput(NotificationActivator.NOTIFICATION_USER_INPUT_DATA[] data)
        {
            _data = data;
        }

        public string this[string key] => _data.First(i => i.Key == key).Value;

        public IEnumerable<string> Keys => _data.Select(i => i.Key);

        public IEnumerable<string> Values => _data.Select(i => i.Value);

        /// <summary>
        /// Counts array entries, so duplicate keys are each counted; Keys may then list a key more
        /// than once.
        /// </summary>
        public int Count => _data.Length;

        public bool ContainsKey(string key) => _data.Any(i => i.Key == key);

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _data.Select(i => new KeyValuePair<string, string>(i.Key, i.Value)).GetEnumerator();

        public bool TryGetValue(string key, out string value)
        {
            foreach (var i in _data)
            {
                if (i.Key == key)
                {
                    value = i.Value;
                    return true;
                }
            }

            value = null;
            return false;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
