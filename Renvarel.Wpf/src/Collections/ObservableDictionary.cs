using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Renvarel.Wpf.Collections
{
    /// <summary>
    /// Dictionary that raises change events and keeps side collections for binding:
    /// insertion-ordered keys for event indexes, a key set and a list of distinct values.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Count={Count}")]
    public class ObservableDictionary<TKey, TValue>
        : NotifyCollectionChanged, IDictionary<TKey, TValue>, IXmlSerializable
    {
        /// <summary>
        /// Element name written for each entry by WriteXml.
        /// </summary>
        protected string KeyName;

        protected const string OBSERVABLE_KEYS_NAME = "ObservableKeys";
        protected const string OBSERVABLE_VALUES_NAME = "ObservableValues";

        /// <summary>
        /// _baseDictionary is the source of truth; the three collections below mirror it and must
        /// be kept in step on every change.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _baseDictionary = new Dictionary<TKey, TValue>();
        private readonly List<TKey> _indexedKeys = new List<TKey>();
        private readonly object _indexedKeysLock = new object();

        ///<summary>
        /// Keys property
        ///</summary>
        public ICollection<TKey> Keys
        {
            get { return ObservableKeys; }
        }
        ///<summary>
        /// Values property
        ///</summary>
        public ICollection<TValue> Values
        {
            get { return ObservableValues; }
        }

        private ObservableCollection<TValue> _observableValues;
        private readonly object _observableValuesLock = new object();
        ///<summary>
        /// Values property
        ///</summary>
        public ObservableCollection<TValue> ObservableValues
        {
            // The value collection is created lazily on first use and starts empty; AddItem and
            // SetItem fill it as entries change.
            get
            {
                if (_observableValues == null)
                {
                    _observableValues = new ObservableCollection<TValue>();
                }
                return _observableValues;
            }
        }

        private ObservableHashSet<TKey> _observableKeys;
        private readonly object _observableKeysLock = new object();
        ///<summary>
        /// Keys property
        ///</summary>
        public ObservableHashSet<TKey> ObservableKeys
        {
            get
            {
                if (_observableKeys == null)
                {
                    _observableKeys = new ObservableHashSet<TKey>();
                }
                return _observableKeys;
            }
        }

        ///<summary>
        /// Returns the number of elements in the dictionary.
        ///</summary>
        public int Count
        {
            get { return _baseDictionary.Count; }
        }
        public bool IsReadOnly
        {
            get { return ((ICollection<KeyValuePair<TKey, TValue>>)_baseDictionary).IsReadOnly; }
        }

        ///<summary>
        /// Gets or sets the value for the key.
        ///</summary>
        ///<param name="key">The name of the key</param>
        ///<exception cref="ArgumentNullException"></exception>
        ///<exception cref="KeyNotFoundException"></exception>
        public TValue this[TKey key]
        {
            get
            {
                return _baseDictionary[key];
            }
            set
            {
                // The indexer adds or replaces and never throws for a missing key on set, unlike
                // Add.
                if (ContainsKey(key))
                    SetItem(key, value);
                else
                    AddItem(key, value);
            }
        }

        public ObservableDictionary()
            : this("Key")
        { }
        public ObservableDictionary(string keyName)
            : base()
        {
            KeyName = keyName;
        }

        ///<summary>
        /// Adds an element to the dictionary.
        ///</summary>
        ///<param name="key">The key</param>
        ///<param name="value">The value</param>
        public void Add(TKey key, TValue value)
        {
            AddItem(key, value);
        }
        ///<summary>
        /// Adds an element to the dictionary.
        ///</summary>
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            AddItem(item.Key, item.Value);
        }
        ///<summary>
        /// Determines whether the dictionary contains an element that has the specified key.
        ///</summary>
        public bool ContainsKey(TKey key)
        {
            return _baseDictionary.ContainsKey(key);
        }
        ///<summary>
        /// Determines whether the dictionary contains an element that has the specified value.
        ///</summary>
        public bool ContainsValue(TValue value)
        {
            // Searches the distinct value list, so the cost grows with the number of distinct
            // values.
            return ObservableValues.Contains(value);
        }
        ///<summary>
        /// Gets a key-value pair at the specified key.
        ///</summary>
        ///<param name="key">The key</param>
        ///<exception cref="ArgumentNullException"></exception>
        ///<returns>A new KeyValuePair</returns>
        public KeyValuePair<TKey, TValue> GetEntry(TKey key)
        {
            // Missing keys throw KeyNotFoundException from the inner dictionary.
            if (key == null)
                throw new ArgumentNullException("key");
            return new KeyValuePair<TKey, TValue>(key, _baseDictionary[key]);
        }
        ///<summary>
        /// Removes the key-value pair at the specified key from the dictionary.
        ///</summary>
        ///<param name="key">The key</param>
        ///<returns>
        /// True if the element is successfully removed; otherwise, false.
        /// This operation also returns false if the element at key was not found
        /// in the dictionary.
        ///</returns>
        public bool Remove(TKey key)
        {
            return RemoveItem(key);
        }
        ///<summary>
        /// Removes the key-element pair at the specified key from the dictionary.
        ///</summary>
        ///<returns>
        /// True if the element is successfully removed; otherwise, false.
        /// This operation also returns false if the element at key was not found
        /// in the dictionary.
        ///</returns>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // The key is removed only when its value matches too.
            return Contains(item) && RemoveItem(item.Key);
        }
        ///<summary>
        /// Removes all the elements that match the conditions defined by the specified predicate.
        ///</summary>
        ///<param name="match">The predicate method for testing</param>
        ///<exception cref="ArgumentNullException"></exception>
        ///<returns>The number of elements that match and have been removed</returns>
        public int RemoveAll(Predicate<TValue> match)
        {
            if (match == null)
                throw new ArgumentNullException("match");
            return RemoveAllItems(p => { return match(p.Value); });
        }
        ///<summary>
        /// Removes all the elements that match the conditions defined by the specified predicate.
        ///</summary>
        ///<param name="match">The predicate method for testing</param>
        ///<exception cref="ArgumentNullException"></exception>
        ///<returns>The number of elements that match and have been removed</returns>
        public int RemoveAll(Predicate<TKey> match)
        {
            if (match == null)
                throw new ArgumentNullException("match");
            return RemoveAllItems(p => { return match(p.Key); });
        }
        ///<summary>
        /// Removes all the elements that match the conditions defined by the specified predicate.
        ///</summary>
        ///<param name="match">The predicate method for testing</param>
        ///<returns>The number of elements that match and have been removed</returns>
        public int RemoveAll(Predicate<KeyValuePair<TKey, TValue>> match)
        {
            // No null check here, so a null match throws NullReferenceException only when the
            // first entry is tested.
            return RemoveAllItems(p => { return match(p); });
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _baseDictionary.TryGetValue(key, out value);
        }

        ///<summary>
        /// Removes all keys and values from the dictionary.
        ///</summary>
        public void Clear()
        {
            ClearItems();
        }

        ///<summary>
        /// Determines whether the dictionary contains a specific value.
        ///</summary>
        ///<returns>
        /// True if item is found; otherwise, false.
        ///</returns>
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_baseDictionary).Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            CopyItems(array, arrayIndex);
        }

        #region [Interface Implementations & Overrides]
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<TKey, TValue>>)_baseDictionary).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<TKey, TValue>>)_baseDictionary).GetEnumerator();
        }
        #endregion
        #region [IXmlSerializable Implementations & Overrides]
        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // Only writing is supported; XmlSerializer cannot read this type back.
            throw new NotSupportedException();
        }
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // Each entry becomes <KeyName Name="key">value</KeyName>; a null value throws on
            // ToString.
            if (Count > 0)
                foreach (KeyValuePair<TKey, TValue> entry in this)
                {
                    writer.WriteStartElement(KeyName);
                    writer.WriteAttributeString("Name", entry.Key.ToString());
                    writer.WriteValue(entry.Value.ToString());
                    writer.WriteEndElement();
                }
        }
        #endregion


        private int RemoveAllItems(Func<KeyValuePair<TKey, TValue>, bool> match)
        {
            int items = 0;
            // Iterates over a snapshot, because RemoveItem changes the dictionary during the loop.
            foreach (KeyValuePair<TKey, TValue> pair in this.ToList())
            {
                if (match(pair))
                {
                    RemoveItem(pair.Key);
                    items++;
                }
            }
            return items;
        }
        protected void ClearItems()
        {
            // Clearing raises one Reset event instead of one Remove per entry.
            _baseDictionary.Clear();
            lock (_indexedKeysLock)
            {
                _indexedKeys.Clear();
            }
            lock (_observableKeysLock)
            {
                ObservableKeys.Clear();
            }
            lock (_observableValuesLock)
            {
                ObservableValues.Clear();
            }
            FireCollectionReset();
        }
        protected bool RemoveItem(TKey key)
        {
            var result = false;
            try
            {
                // A missing or null key throws here and the catch turns that into a false return,
                // so nothing else is changed.
                var item = GetEntry(key);
                // The index is read before removal so the Remove event can report the position the
                // key had, e.g. removing the second key added reports index 1.
                var indexOf = _indexedKeys.IndexOf(key);
                result = _baseDictionary.Remove(key);
                lock (_indexedKeysLock)
                {
                    _indexedKeys.RemoveAt(indexOf);
                }
                lock (_observableKeysLock)
                {
                    ObservableKeys.Remove(item.Key);
                }
                // A value stays in ObservableValues while any other key still maps to it; with A=1
                // and B=1, removing A keeps 1.
                if (!_baseDictionary.ContainsValue(item.Value))
                    lock (_observableValuesLock)
                    {
                        ObservableValues.Remove(item.Value);
                    }
                FireCollectionChanged(NotifyCollectionChangedAction.Remove, item, indexOf);
                return result;
            }
            // Once the entry is removed, an error from a handler reaches the caller.
            catch when (!result)
            {
                return false;
            }
        }
        protected void AddItem(TKey key, TValue value)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            if (_baseDictionary.ContainsKey(key))
                throw new ArgumentException("Attempt to add duplicate key or value.  Value: " + value?.ToString() + ", Key: " + key.ToString());
            _baseDictionary.Add(key, value);
            lock (_indexedKeysLock)
            {
                _indexedKeys.Add(key);
            }
            lock (_observableKeysLock)
                ObservableKeys.Add(key);
            // ObservableValues holds each value once, however many keys share it.
            if (!ObservableValues.Contains(value))
                lock (_observableValuesLock)
                {
                    ObservableValues.Add(value);
                }
            // Fired after all collections are updated, so handlers see a consistent state.
            FireCollectionChanged(NotifyCollectionChangedAction.Add, GetEntry(key));
        }
        protected void SetItem(TKey key, TValue value)
        {
            // The old entry is captured before the overwrite so that the Replace event and the
            // value clean-up can use it.
            var oldItem = GetEntry(key);
            _baseDictionary[key] = value;
            lock (_observableValuesLock)
            {
                // The new value is added only when absent, so each value is held once, as in AddItem.
                if (!ObservableValues.Contains(value))
                    ObservableValues.Add(value);
                if (!_baseDictionary.ContainsValue(oldItem.Value))
                    ObservableValues.Remove(oldItem.Value);
            }
            FireCollectionChanged(NotifyCollectionChangedAction.Replace, GetEntry(key), oldItem, _indexedKeys.IndexOf(key));
        }
        protected void CopyItems(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // Copying out changes nothing, so it raises nothing.
            ((ICollection<KeyValuePair<TKey, TValue>>)_baseDictionary).CopyTo(array, arrayIndex);
        }
        /// <summary>
        /// Every change also announces the ObservableKeys and ObservableValues properties so
        /// bindings to them refresh before the collection event.
        /// </summary>
        protected override void FireCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    this.FirePropertyChanged(OBSERVABLE_KEYS_NAME);
                    this.FirePropertyChanged(OBSERVABLE_VALUES_NAME);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    this.FirePropertyChanged(OBSERVABLE_KEYS_NAME);
                    this.FirePropertyChanged(OBSERVABLE_VALUES_NAME);
                    break;
            }
            base.FireCollectionChanged(args);
        }

    }
}
