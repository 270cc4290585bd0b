/*
 * Only assignments through the new indexer raise CollectionChanged, always as Reset. Add, Remove,
 * Clear, and indexer use through a Dictionary-typed reference hide nothing and raise no event.
 */
using System.Collections.Specialized;

namespace JoinWebUI.Extensions
{
    /// <summary>Dictionary that reports each value set through its indexer.</summary>
    public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, INotifyCollectionChanged where TKey : notnull
    {
        public event NotifyCollectionChangedEventHandler? CollectionChanged;

        public new TValue this[TKey key]
        {
            get => base[key];
            set
            {
                base[key] = value;
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
