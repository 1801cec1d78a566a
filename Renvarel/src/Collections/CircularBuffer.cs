using System;
using System.Collections;
using System.Collections.Generic;

namespace Renvarel.Collections
{
	/// <summary>
	/// Byte FIFO buffer that grows in 1024-byte steps up to a fixed maximum.
	/// </summary>
	public sealed class CircularBuffer : IReadOnlyCollection<byte>
	{
        /// <summary>
        /// The initial size of the buffer, if a size is not provided.
        /// </summary>
		const int DEFAULT_BUFFER_SIZE = 1024;

        /// <summary>
        /// The maximum allowed size of the buffer in memory.
        /// </summary>
		const int MAX_BUFFER_SIZE = 100 * DEFAULT_BUFFER_SIZE * DEFAULT_BUFFER_SIZE;  // 100 MB

        /// <summary>
        /// The initial size of the buffer from the constructor.
        /// </summary>
		readonly int _initialSize;

        /// <summary>
        /// The byte storage array for the circular buffer.  Changing this array is not recommended.
        /// </summary>
		byte[] Buffer { get; set; }

        /// <summary>
        /// The index of the first byte in the buffer array.
        /// </summary>
        int _startIndex;

        /// <summary>
        /// The index after the last byte in the buffer array.  I.E. If this object has not been cleared, or the search looped around the
        /// end of the array, then this marks the end of the array.
        /// </summary>
		int _endIndex;

        /// <summary>
        /// Returns the total size of the buffer array.
        /// </summary>
		int Size => Buffer.Length;

        /// <summary>
        /// The number of elements in the buffer that are valid.
        /// </summary>
		public int Count
		{
			get
			{
				// Equal start and end indices always mean empty, so the buffer never fills
				// completely; CheckBufferSize grows it before that happens.
				if (_endIndex > _startIndex)
					return _endIndex - _startIndex;
				else if (_endIndex < _startIndex)
					return Size - _startIndex + _endIndex;
				else
					return 0;
			}
		}

        /// <summary>
        /// Returns the top of the buffer, does not modify the contents of the buffer.
        /// </summary>
        public byte Next => Buffer[_startIndex];
		
        /// <summary>
        /// Wrapper around a byte array that provides circular reading functions.  The backing buffer is a byte array, but the CircularBuffer
        /// object makes use of the end of the array dynamically, reducing the memory footprint re-allocation.
        /// </summary>
        /// <param name="capacity"></param>
		public CircularBuffer(int capacity = DEFAULT_BUFFER_SIZE)
		{
			// A capacity of 0 gives Size 0, where the modulo in the indexer divides by zero.
			Buffer = new byte[capacity];
			_initialSize = capacity;
		}

        /// <summary>
        /// Removes all elements from the buffer and resets its memory footprint to its original size provided.
        /// </summary>
		public void Clear()
		{
			this._startIndex = 0;
			this._endIndex = 0;
			// Shrinks back to the constructor capacity, dropping any growth.
			this.Buffer = new byte[_initialSize];
		}

        /// <summary>
        /// Writes data to the buffer.
        /// </summary>
        /// <param name="data">The object to write to the buffer.</param>
		public void Write(byte[] data)
		{
            if (data is null)
                throw new ArgumentNullException(nameof(data));

            CopyToBuffer(data);
		}

        /// <summary>
        /// Reads the buffer, removing elements once read.
        /// </summary>
        public byte[] Read(int amount)
        {
            if (amount <= 0)
                throw new ArgumentOutOfRangeException(nameof(amount));

            // Returns null when empty; otherwise the bytes read, at most amount and at most Count.
            if (this.Count == 0)
                return null;

            byte[] returnArray = new byte[Math.Min(amount, this.Count)];
            CopyFromBuffer(returnArray, amount, true);
            return returnArray;
        }

        /// <summary>
        /// Searches for a matched byte or number of bytes in the buffer.  Returns the index of the buffer where the match was made.
        /// </summary>
        public int Search(byte match)
        {
            // An empty buffer with Size > 0 also returns -1, because the loop does not run when
            // start equals end.
            if (this.Size == 0)
                return -1;

			int index = 0;
            for (int i = this._startIndex;
                 i != this._endIndex;
                 i = (i + 1) % Size)
            {
                if (Buffer[i] == match)
                    return index;
                
				index++;
            }

			return -1;
        }

        /// <summary>
        /// Gets the IReadOnlyCollection enumerator for this collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<byte> GetEnumerator()
        {
            // Yields bytes in read order starting at the oldest.
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Gets a specific element in the buffer from the start of its current index.
        /// </summary>
        /// <param name="index">The index from the start of the buffer to the given element, or the current start index when wraparound occurs.</param>
        /// <returns></returns>
        public byte this[int index]
		{
			get
			{
				// Bounded by Count, so no index reaches bytes that were read or never written.
				if (index >= Count)
					throw new ArgumentOutOfRangeException();
				
				return Buffer[(_startIndex + index) % Size];
			}
		}

        /// <summary>
        /// Checks if the additional is going to surpass the buffer length.  If so, it resizes the buffer.
        /// </summary>
        /// <param name="additionalLength"></param>
		private void CheckBufferSize(int additionalLength)
		{
			// Uses >= so a write that would make Count equal Size grows the buffer first and keeps
			// start and end from meeting.
			if (this.Count + additionalLength >= Size)
				ResizeBuffer(additionalLength);
		}

        /// <summary>
        /// Reallocates the buffer to hold more data past its max size.
        /// </summary>
        /// <param name="expansionMinimum">The minimum amount of data to allow into the buffer at once.</param>
        private void ResizeBuffer(int expansionMinimum)
		{
			// Grows by the requested length rounded up to a 1024 multiple, e.g. Size 1024 and 1500
			// more bytes gives 1024 + 2048 = 3072.
			int newSize = Size + (int)Math.Ceiling((double)expansionMinimum / DEFAULT_BUFFER_SIZE) * DEFAULT_BUFFER_SIZE;
			
            if (newSize > MAX_BUFFER_SIZE)
				throw new InsufficientMemoryException("CircularBuffer max buffer size exceeded");
			
			// Count is read before the buffer is replaced, because the new buffer's indices change
			// it.
			int count = Count;
			byte[] newBuffer = new byte[newSize];
			// Copies the data unwrapped into the start of the new array, so start becomes 0 and
			// end becomes count.
			CopyFromBuffer(newBuffer, count);
			Buffer = newBuffer;
			_startIndex = 0;
			_endIndex = count;
		}

        /// <summary>
        /// Copies length bytes from the buffer to destinationArray with an optional index move.  Set modifyIndices to true to read
        /// the index.
        /// </summary>
        private void CopyFromBuffer(Array destinationArray, int length, bool modifyIndices = false)
        {
            // Nothing is copied, and the indices stay unchanged, when the buffer is empty or
            // length is not positive.
            if (this._endIndex == _startIndex || length <= 0)
                return;

            // Determine whether the copy would wraparound the end of the buffer.
            if (this._endIndex > _startIndex || _startIndex + length < this.Size)
            {
                // If the length is greater than the count, copy count elements.  Otherwise, copy length elements.
                int copyLength = Math.Min(this.Count, length);
                Array.Copy(this.Buffer, _startIndex, destinationArray, 0, copyLength);

                if (modifyIndices)
                    this._startIndex += copyLength;
            }
            else
            {
                // wraparound copy, copy from start index to the end of the buffer.
                int initialCopyLength = this.Size - _startIndex;
                Array.Copy(this.Buffer, _startIndex, destinationArray, 0, initialCopyLength);
                
                if (this._endIndex > 0)
                {
                    // there is data after the buffer wraps around, copy it too.
                    int endCopyLength = Math.Min(this._endIndex, length - initialCopyLength);
                    Array.Copy(this.Buffer, 0, destinationArray, initialCopyLength, endCopyLength);
                    
                    if (modifyIndices)
                        this._startIndex = endCopyLength;
                }
                else if (modifyIndices)
                {
                    this._startIndex = 0;
                }
            }

            // Edge case: if the buffer has been completely read, reset the start index to 0.
            if (this._startIndex == Size)
                this._startIndex = 0;
        }

        /// <summary>
        /// Copies the source array to the buffer.
        /// </summary>
		private void CopyToBuffer(Array sourceArray)
		{
			// Growing first means the writes below fit, so end never passes start.
			this.CheckBufferSize(sourceArray.Length);
			
			// Free space from the end index to the end of the array, or up to the byte before
			// start when the data already wraps.
			int remainingLength;
			
            if (_endIndex >= _startIndex)
				remainingLength = this.Size - _endIndex;
			else
				remainingLength = _startIndex - _endIndex - 1;
			
			int copyLength = Math.Min(remainingLength, sourceArray.Length);
			Array.Copy(sourceArray, 0, Buffer, _endIndex, copyLength);
			_endIndex += copyLength;
			
            if (sourceArray.Length > remainingLength)
            {
                // Any remainder wraps to the start of the array.
                Array.Copy(sourceArray, remainingLength, Buffer, 0, sourceArray.Length - remainingLength);
                this._endIndex = sourceArray.Length - remainingLength;
            }

			// End index is kept below Size so it stays a valid write position.
			if (_endIndex == Size)  // Reset the end index if it has reached the end of the array.
				this._endIndex = 0;
		}
	}
}
