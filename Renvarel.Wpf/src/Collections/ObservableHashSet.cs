using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;

namespace Renvarel.Wpf.Collections
{
    /// <summary>
    /// HashSet wrapper that raises collection change events for each change to its contents.
    /// </summary>
    public class ObservableHashSet<T> : NotifyCollectionChanged, ISet<T>, IReadOnlyCollection<T>, ISerializable, IDeserializationCallback
    {
        HashSet<T> BaseHashSet;

        public ObservableHashSet()
        {
            BaseHashSet = new HashSet<T>();
        }
        public ObservableHashSet(IEnumerable<T> collection)
        {
            // An incoming HashSet is shared rather than copied, so changes made through the
            // original set raise no events here.
            if (collection is HashSet<T>)
                BaseHashSet = (collection as HashSet<T>);
            else
                BaseHashSet = new HashSet<T>(collection);
        }
        public ObservableHashSet(IEqualityComparer<T> comparer)
        {
            BaseHashSet = new HashSet<T>(comparer);
        }
        public ObservableHashSet(IEnumerable<T> collection, IEqualityComparer<T> comparer)
        {
            BaseHashSet = new HashSet<T>(collection, comparer);
        }

        ///<summary>
        /// Gets the System.Collections.Generic.IEqualityComparer`1 object that is used
        /// to determine equality for the values in the set.
        ///</summary>
        ///<returns>
        /// The IEqualityComparer` object that is used to
        /// determine equality for the values in the set.
        ///</returns>
        public IEqualityComparer<T> Comparer
        {
            get { return BaseHashSet.Comparer; }
        }
        ///<summary>
        /// Gets the number of elements that are contained in a set.
        ///</summary>
        ///<returns>
        /// The number of elements that are contained in the set.
        ///</returns>
        public int Count
        {
            get { return BaseHashSet.Count; }
        }
        /// <summary>
        /// Gets a value that indicates whether the instance is read-only.
        /// </summary>
        /// <returns>true if the instance is read-only; otherwise, false.</returns>
        bool ICollection<T>.IsReadOnly
        {
            get { return ((ICollection<T>)BaseHashSet).IsReadOnly; }
        }

        /// <summary>
        /// Returns false without an event when the item is already present.
        /// </summary>
        public bool Add(T item)
        {
            return AddItem(item);
        }
        void ICollection<T>.Add(T item)
        {
            AddItem(item);
        }
        public void Clear()
        {
            ClearItems();
        }
        public bool Contains(T item)
        {
            return BaseHashSet.Contains(item);
        }
        public void CopyTo(T[] array)
        {
            BaseHashSet.CopyTo(array);
        }
        public void CopyTo(T[] array, int arrayIndex)
        {
            BaseHashSet.CopyTo(array, arrayIndex);
        }
        public void CopyTo(T[] array, int arrayIndex, int count)
        {
            BaseHashSet.CopyTo(array, arrayIndex, count);
        }

        ///<summary>
        /// Removes all elements in the specified collection from the current set.
        ///</summary>
        ///<param name="other">
        /// The collection of items to remove from the set.
        ///</param>
        public void ExceptWith(IEnumerable<T> other)
        {
            // The removed items are taken before the set changes.
            IEnumerable<T> intersection = BaseHashSet.Intersect(other).ToList();
            // An event is raised only when at least one element would be removed.
            if (intersection.GetEnumerator().MoveNext())
            {
                BaseHashSet.ExceptWith(other);
                this.FireCollectionChanged(NotifyCollectionChangedAction.Remove, intersection);
            }
        }

        ///<summary>
        /// Returns an enumerator that iterates through a set.
        ///</summary>
        ///<returns>
        /// An IEnumerator instance that can be used to
        /// iterate through the collection.
        ///</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return BaseHashSet.GetEnumerator();
        }

        /// <summary>
        /// Modifies the current set so that it contains only elements that are also
        /// in a specified collection.
        /// </summary>
        /// <param name="other">The collection to compare to the current set.</param>
        public void IntersectWith(IEnumerable<T> other)
        {
            // The removed items are taken before the set changes.
            IEnumerable<T> except = BaseHashSet.Except(other).ToList();
            if (except.GetEnumerator().MoveNext())
            {
                BaseHashSet.IntersectWith(other);
                this.FireCollectionChanged(NotifyCollectionChangedAction.Remove, except);
            }
        }

        /// <summary>
        /// Determines whether a set is a proper (strict) subset of a collection.
        /// </summary>
        /// <param name="other">The collection to compare to the current set.</param>
        /// <returns>
        /// true if the current set is a proper subset of other;
        /// otherwise, false.
        /// </returns>
        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            return BaseHashSet.IsProperSubsetOf(other);
        }
        /// <summary>
        /// Determines whether a set is a proper (strict) superset of a specified collection.
        /// </summary>
        /// <param name="other">The collection to compare to the current set.</param>
        /// <returns>
        /// true if the current set is a proper superset of other;
        /// otherwise, false.
        /// </returns>
        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            return BaseHashSet.IsProperSupersetOf(other);
        }
        /// <summary>
        /// Determines whether a set is a subset of a specified collection.
        /// </summary>
        /// <param name="other">The collection to compare to the current set.</param>
        /// <returns>
        /// true if the current set is a subset of other;
        /// otherwise, false.
        /// </returns>
        public bool IsSubsetOf(IEnumerable<T> other)
        {
            return BaseHashSet.IsSubsetOf(other);
        }
        /// <summary>
        /// Determines whether a set is a superset of a specified collection.
        /// </summary>
        /// <param name="other">The collection to compare to the current set.</param>
        /// <returns>
        /// true if the current set is a superset of other;
        /// otherwise, false.
        /// </returns>
        public bool IsSupersetOf(IEnumerable<T> other)
        {
            return BaseHashSet.IsSupersetOf(other);
        }
        /// <summary>
        /// Determines whether the current set overlaps with the specified collection.
        /// </summary>
        /// <param name="other">The collection to compare to the current set.</param>
        /// <returns>
        /// true if the current set and other share at least
        /// one common element; otherwise, false.
        /// </returns>
        public bool Overlaps(IEnumerable<T> other)
        {
            return BaseHashSet.Overlaps(other);
        }
        public bool Remove(T item)
        {
            return RemoveItem(item);
        }
        public int RemoveWhere(System.Predicate<T> match)
        {
            return RemoveItemsWhere(match);
        }
        /// <summary>
        /// Determines whether the current set and the specified collection contain the
        /// same elements.
        /// </summary>
        /// <param name="other">The collection to compare to the current set.</param>
        /// <returns>
        /// true if the current set is equal to other;
        /// otherwise, false.
        /// </returns>
        public bool SetEquals(IEnumerable<T> other)
        {
            return BaseHashSet.SetEquals(other);
        }

        /// <summary>
        /// Modifies the current set so that it contains only elements that are present
        /// either in the current set or in the specified collection, but not both.
        /// </summary>
        /// <param name="other">The collection to compare to the current set.</param>
        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            // Both differences are computed before changing the set; elements only in other are
            // added and shared ones are removed.
            IEnumerable<T> added = other.Except(BaseHashSet).ToList();
            IEnumerable<T> removed = BaseHashSet.Intersect(other).ToList();
            bool hasAdded = added.GetEnumerator().MoveNext();
            bool hasRemoved = removed.GetEnumerator().MoveNext();
            if (hasAdded || hasRemoved)
            {
                BaseHashSet.SymmetricExceptWith(other);
                if (hasRemoved)
                    this.FireCollectionChanged(NotifyCollectionChangedAction.Remove, removed);
                if (hasAdded)
                    this.FireCollectionChanged(NotifyCollectionChangedAction.Add, added);
            }
        }
        public void TrimExcess()
        {
            BaseHashSet.TrimExcess();
        }
        /// <summary>
        /// Modifies the current set so that it contains all elements that are present
        /// in either the current set or the specified collection.
        /// </summary>
        /// <param name="other">
        /// The collection to compare to the current set.
        /// </param>
        public void UnionWith(IEnumerable<T> other)
        {
            IEnumerable<T> except = other.Except(BaseHashSet).ToList();
            // No event is raised when other brings nothing new.
            if (except.GetEnumerator().MoveNext())
            {
                BaseHashSet.UnionWith(other);
                this.FireCollectionChanged(NotifyCollectionChangedAction.Add, except);
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)BaseHashSet).GetEnumerator();
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            BaseHashSet.GetObjectData(info, context);
        }
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            ((IDeserializationCallback)BaseHashSet).OnDeserialization(sender);
        }

        #region [Protected Members]
        protected bool AddItem(T item)
        {
            // HashSet.Add returns false for a duplicate, which suppresses the event.
            if (BaseHashSet.Add(item))
            {
                this.FireCollectionChanged(NotifyCollectionChangedAction.Add, item);
                return true;
            }
            return false;
        }
        protected bool RemoveItem(T item)
        {
            var result = BaseHashSet.Remove(item);
            // Removing an absent item raises nothing.
            if (result)
                FireCollectionChanged(NotifyCollectionChangedAction.Remove, item);
            return result;
        }
        protected int RemoveItemsWhere(System.Predicate<T> match)
        {
            // The matching items are taken before RemoveWhere changes the set.
            var removedItems = BaseHashSet.Where(i => match(i)).ToList();
            var result = BaseHashSet.RemoveWhere(match);
            // Raised only when something matched, as RemoveItem does.
            if (result > 0)
                this.FireCollectionChanged(NotifyCollectionChangedAction.Remove, removedItems);
            return result;
        }
        protected void ClearItems()
        {
            BaseHashSet.Clear();
            // Clearing raises one Reset event, not one per element.
            FireCollectionReset();
        }

        #endregion
    }
}
