/*
 * Checks CircularBuffer with an 8-byte size, covering reads, indexing, search and storing more
 * than its size. Also checks that DropoutStack drops its oldest items beyond 5, throws on an empty
 * stack and refuses size 0.
 */
using System;
using System.Linq;
using Renvarel.Collections;
using Xunit;

namespace Renvarel.Tests
{
    public class CollectionsTests
    {
        [Fact]
        public void CircularBufferReadsWhatWasWrittenAcrossTheWrapAndPastItsSize()
        {
            var buffer = new CircularBuffer(8);
            buffer.Write(new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, buffer.Read(5));
            // Read returns fewer bytes than asked for when fewer are stored, and null once the
            // buffer is empty.
            Assert.Null(buffer.Read(1));

            buffer.Write(new byte[] { 4, 5, 6, 7, 8 });
            // Seven bytes are now stored across the wrap. After four are read, indexes 0 to 2 hold
            // 8, 9 and 10, and Search returns a byte's index or -1.
            buffer.Write(new byte[] { 9, 10 });
            Assert.Equal(new byte[] { 4, 5, 6, 7 }, buffer.Read(4));
            Assert.Equal(new byte[] { 8, 9, 10 }, buffer.ToArray());
            Assert.Equal(10, buffer[2]);
            Assert.Throws<ArgumentOutOfRangeException>(() => buffer[3]);
            Assert.Equal(2, buffer.Search(10));
            Assert.Equal(-1, buffer.Search(4));

            // Ten more bytes make 13 stored in a size-8 buffer, and all of them are read back in
            // order.
            buffer.Write(Enumerable.Range(11, 10).Select(b => (byte)b).ToArray());
            Assert.Equal(13, buffer.Count);
            Assert.Equal(Enumerable.Range(8, 13).Select(b => (byte)b), buffer.Read(100));
            Assert.Throws<ArgumentOutOfRangeException>(() => buffer.Read(0));
        }

        [Fact]
        public void DropoutStackKeepsTheNewestItemsTopFirst()
        {
            var stack = new DropoutStack<int>(5);
            stack.Push(1);
            stack.Push(2);
            Assert.Equal(new[] { 2, 1 }, stack.ToList());

            // Pushing 3 to 7 drops 1 and 2, leaving the newest five with the top first.
            for (var i = 3; i <= 7; i++)
                stack.Push(i);
            Assert.Equal(new[] { 7, 6, 5, 4, 3 }, stack);
            Assert.Equal(7, stack.Pop());
            Assert.Equal(6, stack.Peek());
            Assert.Contains(3, stack);

            stack.Clear();
            Assert.Empty(stack);
            Assert.Throws<InvalidOperationException>(() => stack.Pop());
            Assert.Throws<InvalidOperationException>(() => stack.Peek());
            Assert.False(stack.TryPop(out _));
            Assert.Throws<ArgumentException>(() => new DropoutStack<int>(0));
        }
    }
}
