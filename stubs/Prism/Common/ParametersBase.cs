// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: the
// key/value store behind NavigationParameters and DialogParameters. A missing key gives default(T).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Prism.Common
{
    /// <summary>
    /// Has no query-string constructor, string indexer, TryGetValue&lt;T&gt; or GetValues&lt;T&gt;,
    /// unlike Prism's ParametersBase, which offers all of them.
    /// </summary>
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        public int Count => entries.Count;

        public IEnumerable<string> Keys
        {
            get
            {
                foreach (var entry in entries)
                {
                    yield return entry.Key;
                }
            }
        }

        public void Add(string key, object value) => entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => entries.Exists(entry => entry.Key == key);

        public T GetValue<T>(string key)
        {
            var index = entries.FindIndex(entry => entry.Key == key);
            if (index < 0)
            {
                return default;
            }

            var value = entries[index].Value;
            if (value == null)
            {
                return default;
            }
            if (value is T typed)
            {
                return typed;
            }

            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(target.IsEnum ? Enum.ToObject(target, value) : Convert.ChangeType(value, target));
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
