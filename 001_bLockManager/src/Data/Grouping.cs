using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace bLockManager.Data
{
    /// <summary>
    /// A group of a grouped list: its header item and its rows (none when items is null).
    /// </summary>
    public class Grouping<TKey, TItem> : ObservableCollection<TItem>
    {
        public Grouping(TKey key, IEnumerable<TItem> items) : base(items ?? new TItem[0])
        {
            Key = key;
        }

        public TKey Key { get; }
    }
}
