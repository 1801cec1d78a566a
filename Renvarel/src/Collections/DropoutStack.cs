using System;
using System.Collections;
using System.Collections.Generic;

namespace Renvarel.Collections
{
	/// <summary>
	/// Fixed-capacity stack; once full, each Push overwrites the oldest item.
	/// </summary>
	public sealed class DropoutStack<T> : ICollection<T>, IEnumerable, IReadOnlyCollection<T>
	{
		private readonly int _capacity;  // Total number of items the stack can hold.
		private int _index;  // The index of the item to be replaced next.
		private readonly T[] _stack;  // The backing array of the stack.

		public int Count { get; private set; }  // How many items are being tracked in the stack.
		bool ICollection<T>.IsReadOnly => false;  // Indicates whether this stack is read only.  (It isn't.)

		public DropoutStack(int capacity)
		{
			if (capacity <= 0)
				throw new ArgumentException("Size must be a positive integer");
			
			this._capacity = capacity;
			this._index = 0;  // Index starts at 0.
			this.Count = 0;  // No items in the stack at initialization.
			this._stack = new T[this._capacity];  // Stack holds capacity items.
		}

		// Places a new top item on the stack, potentially overwriting the last item.
		public void Push(T item)
		{
			// _index always points at the next slot to write, so the top item sits just before it.
			this._stack[_index] = item;
			this._index = (_index + 1) % this._capacity;
			// Count stops at capacity; beyond that a push drops the oldest item rather than
			// growing.
			if (Count < this._capacity)
				this.Count++;					
		}

		// Returns the last item in the stack.
		public T Peek()
		{
			if (this.Count <= 0)
				throw new InvalidOperationException("Stack empty, cannot peek item.");
			
			// Adding capacity before the modulo keeps the index non-negative when _index is 0,
			// e.g. capacity 5 and index 0 give slot 4.
			return this._stack[(this._capacity + this._index - 1) % this._capacity];
		}

		// Discards the last item in the stack, returning the index and count state.
		public T Pop()
		{
			if (this.Count <= 0)
				throw new InvalidOperationException("Stack empty, cannot pop item.");
			
			return InternalPop();
		}

		public bool TryPop(out T item)
		{
			item = default;
			if (this.Count <= 0)
				return false;
			
			item = InternalPop();
			return true;
		}

		private T InternalPop()
		{
			// Modulo is required in case capacity < index after pop call, preventing an IndexOutOfBoundsException later on.
			this._index = (this._capacity + this._index - 1) % this._capacity;
			this.Count--;
			// Popped slots are not cleared, so the array keeps references to those items.
			return this._stack[_index];
		}

		void ICollection<T>.Add(T item) => Push(item);  // ICollection<T> interface equivalent for Push().

		public void Clear()
		{
			// Only resets counters; the array keeps its old items, but with Count 0 GetEnumerator
			// and CopyTo give none of them.
			this.Count = 0;
			this._index = 0;
		}

		bool ICollection<T>.Contains(T item)
		{
			// Iterate backwards over the stack, beginning at the most recently added item and going back to the
			// beginning of the stack's capacity.
			for (int i = 0; i < Count; i++)
				if (Equals(item, this._stack[(this._capacity + this._index - i - 1) % this._capacity]))
					return true;
			
			return false;
		}

        /// <summary>
        /// Copies the Count items held, top first, as GetEnumerator gives them.
        /// </summary>
        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            foreach (T item in this)
                array[arrayIndex++] = item;
        }

        // Walks the Count items held from the top down, as Contains does.
        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this._stack[(this._capacity + this._index - i - 1) % this._capacity];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // Pop should be used instead.
        bool ICollection<T>.Remove(T item) => throw new NotSupportedException("Cannot remove items from stack.  Use Pop() instead.");
    }
}
