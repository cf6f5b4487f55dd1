/*
 * Extends SerializableDictionary so that setting an entry by index, or adding one, raises
 * CollectionChanged with Add or Replace, then PropertyChanged for "Count" and "Item[]". Both
 * members hide the base ones with new, so calls made through a base-typed reference raise no
 * events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace EVDEVAN.Core
{
    /// <summary>
    /// A serializable dictionary that tells its observers when an entry is added or replaced.
    /// </summary>
    [Serializable()]
    public class ObservableDictionary<TKey, TValue> : SerializableDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        public ObservableDictionary() : base()
        {
        }

        public ObservableDictionary(int initialCapacity) : base(initialCapacity)
        {
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public new TValue this[TKey key]
        {
            get { return base[key]; }
            set
            {
                TValue old_value;
                // The old value is read before the write, so the Replace event can carry it as the
                // old item.
                bool replacing = TryGetValue(key, out old_value);
                base[key] = value;
                KeyValuePair<TKey, TValue> new_item = new KeyValuePair<TKey, TValue>(key, value);
                OnChanged(replacing
                    ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new_item, new KeyValuePair<TKey, TValue>(key, old_value))
                    : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new_item));
            }
        }

        public new void Add(TKey key, TValue value)
        {
            // base.Add runs first, so a duplicate key throws before any event is raised.
            base.Add(key, value);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
        }

        private void OnChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
            // Count is announced even on Replace, where the count has not changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }
    }
}
