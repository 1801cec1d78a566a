using System;
using System.Collections;
using System.Collections.Generic;

namespace Renvarel.Extensions
{
	public static class EnumerableExtensions
	{		
		/// <summary>
		/// Lazy batching: each inner sequence reads from the one shared enumerator, so batches must
		/// be consumed in order; skipping or re-enumerating an inner batch shifts or loses items.
		/// </summary>
		public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int size)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (size <= 0)
				throw new ArgumentOutOfRangeException(nameof(size), "Cannot make batches of 0 or less.");
			
			using (IEnumerator<T> enumerator = source.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					// Return an enumerable that uses the enumerator from the top-level extension.
					// Yielding before the batch is consumed means the next MoveNext here advances
					// past items the previous batch never read.
					yield return TakeFrom(enumerator, size);
				}
			}
		}

		/// <summary>
		/// Eager batching: each batch is a fresh array, so batches can be stored or read out of
		/// order.
		/// </summary>
		public static IEnumerable<IEnumerable<T>> BatchEager<T>(this IEnumerable<T> source, int size)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (size <= 0)
				throw new ArgumentOutOfRangeException(nameof(size), "Cannot make batches of 0 or less.");
			
			using (IEnumerator<T> enumerator = source.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					// Use an array instead of an IEnumerable for eager enumeration.
	                T[] batch = new T[size];
	                batch[0] = enumerator.Current;
	                // Starts at 1 because the element from the outer MoveNext is already stored at
	                // index 0.
	                int i = 1;

	                // Use a for loop instead of an IEnumerator or foreach for optimization.
	                for (; i < size && enumerator.MoveNext(); i++)
	                    batch[i] = enumerator.Current;
	                
	                // i corresponds to the length of batch because the for loop increments it.
	                if (i != size)
	                    Array.Resize(ref batch, i);
	                
	                // The last batch may be shorter; with 10 items and size 4 the batch lengths
	                // are 4, 4 and 2.
	                yield return batch;
				}
			}
		}

		/// <summary>
		/// Returns true when the source holds at least quantity items, stopping enumeration as soon
		/// as that is known.
		/// </summary>
		public static bool CountTo<T>(this IEnumerable<T> source, int quantity)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			// A negative quantity also returns true, since every count is at least it.
			if (quantity == 0)
				return true;  // Edge case: count from "no items" must always return true.
			
			// Avoid enumerating over an ICollection or ICollection<T>, since these have a cached value for
			// the count of items.  If one of these is the backing of the enumerable, use that instead.
			if (source is ICollection<T> genericCollection)
				return genericCollection.Count >= quantity;
			else if (source is ICollection collection)
				return collection.Count >= quantity;

            int i = 0;
            foreach (T item in source)
            {
                if (++i >= quantity)  // Increment i and check in one instruction.
                    return true;      // Avoids unnecessarily enumerating over the rest of the source.
            }

            return false;
		}

		/// <summary>
		/// Counts only items that match the predicate, so every source is enumerated, collections
		/// included.
		/// </summary>
		public static bool CountTo<T>(this IEnumerable<T> source, Func<T, bool> predicate, int quantity)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (predicate == null)
				throw new ArgumentNullException(nameof(predicate));

			if (quantity == 0)
				return true;  // Edge case: count from "no items" must always return true.

            int i = 0;
            foreach (T item in source)
            {
                if (predicate(item))
                    if (++i >= quantity)
                        return true;
            }

            return false;
		}
		
		// Wrapper around IEnumerator for the root extension method for batching.  Reduces the number of enumerator instances setting
		// by one and makes use of yield syntax.
		private static IEnumerable<T> TakeFrom<T>(IEnumerator<T> enumerator, int size)
		{
			// The caller has already moved to this element, so it is yielded before any further
			// MoveNext.
			yield return enumerator.Current;

			for (int i = 0; i < size - 1 && enumerator.MoveNext(); i++)
				yield return enumerator.Current;
		}
	}
}
