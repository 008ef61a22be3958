/*
 * xUnit tests that pin down the expected behaviour of the buffer and collection helpers:
 * SegmentBuffer reading, writing, claiming and resetting; NativeBuffer filling and copying over
 * arrays pinned with `fixed`; weighted index picking; neighbour search; and list, map and segment
 * helpers. The small classes at the top give fixed, predictable results so each assertion can be
 * traced by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace FileMill.Tests
{
    public unsafe class MemoryTests
    {
        /// <summary>
        /// Aggregate ignores both operands and returns the stored value, so the test controls the
        /// value PickWeightedIndex gets from it.
        /// </summary>
        sealed class Fixed : IBinaryOperator<double>
        {
            readonly double value;
            public Fixed(double value) { this.value = value; }
            public double Aggregate(double left, double right) => value;
        }

        /// <summary>
        /// Compare is negative when the stored key is smaller than the one given.
        /// </summary>
        sealed class Key : IKeyComparer<int>
        {
            readonly int key;
            public Key(int key) { this.key = key; }
            public int Compare(int other) => key.CompareTo(other);
        }

        /// <summary>
        /// Combine ignores its argument and returns a new Node with the same Value, so Clone gives
        /// a separate object.
        /// </summary>
        sealed class Node : ICombinable<Node>
        {
            public int Value;
            public Node Combine(ICombinable<Node> other) => new Node { Value = Value };
            public object Clone() => Combine(null);
        }

        /// <summary>
        /// Copies only the window from Start to End, so assertions compare window contents rather
        /// than the whole backing array.
        /// </summary>
        static byte[] Bytes(Segment<byte> s) => s.Items.AsSpan(s.Start, s.Count()).ToArray();

        [Fact]
        public void SegmentBuffer_PushThenReadPeekTake()
        {
            var b = new SegmentBuffer<byte>();
            for (var i = 1; i <= 40; i++) b.Push((byte)i);   // grows past the first array
            Assert.Equal(40, b.GetLength());
            b.Position = 0;
            // ReadItem returns 1 and moves Position to 1; Peek then returns 2 and 3 without moving
            // it.
            Assert.Equal(1, b.ReadItem<EndOfStreamException>());
            Assert.Equal(new byte[] { 2, 3 }, Bytes(b.Peek<EndOfStreamException>(2)));
            Assert.Equal(1, b.Position);
            // Take moves Position from 1 to 4, leaving 40 - 4 = 36 items.
            Assert.Equal(new byte[] { 2, 3, 4 }, Bytes(b.Take<EndOfStreamException>(3)));
            Assert.Equal(36, b.GetRemaining());
            // TakeUpTo returns only the 36 items left instead of throwing for 100.
            Assert.Equal(36, b.TakeUpTo<EndOfStreamException>(100).Count());
            Assert.Throws<EndOfStreamException>(() => b.ReadItem<EndOfStreamException>());
            // The exception thrown is the type given as the generic argument.
            Assert.Throws<InvalidDataException>(() => b.Peek<InvalidDataException>(1));
            Assert.Empty(Bytes(b.TakeRemaining<EndOfStreamException>()));
        }

        [Fact]
        public void SegmentBuffer_TakeCopyIsDetached()
        {
            var b = new SegmentBuffer<byte>(new Segment<byte>(new byte[] { 7, 8, 9 }));
            var copy = b.TakeCopy<EndOfStreamException>(2);
            // The copy was taken before this write, so it still holds 7 and 8.
            b.buffer.SetItemAt(0, 99);
            Assert.Equal(new byte[] { 7, 8 }, Bytes(copy));
            // ResetWith replaces the contents and sets Position back to 0.
            b.ResetWith(new ListContents { Items = new byte[] { 5 } });
            Assert.Equal(0, b.Position);
            Assert.Equal(5, b.ReadItem<EndOfStreamException>());
        }

        [Fact]
        public void SegmentBuffer_ClaimKeepsPositionAndAdvanceCommits()
        {
            var b = new SegmentBuffer<byte>();
            var w = b.Claim(5);
            Assert.Equal(5, w.Count());
            Assert.Equal(0, b.Position);
            w.SetItemAt(0, 42);
            b.Advance(1);
            Assert.Equal(1, b.Position);
            // The length counts the whole 5-item claim, though Advance committed only 1.
            Assert.Equal(5, b.GetLength());
            Assert.Equal(42, b.buffer.ItemAt(0));
        }

        [Fact]
        public void SegmentBuffer_WriteFromCopiesIntoBufferAndThrowsWhenFull()
        {
            var b = new SegmentBuffer<byte>(new Segment<byte>(4));
            var src = new byte[] { 1, 2, 3 };
            fixed (byte* p = src) b.WriteFrom<InvalidDataException>(new NativeBuffer<byte>(p, 3));
            // The fourth item keeps its default 0.
            Assert.Equal(new byte[] { 1, 2, 3, 0 }, b.buffer.Window.Items);
            Assert.Equal(3, b.Position);
            // Only 1 of the 4 items is left, so writing 3 more throws instead of growing, unlike
            // the default buffer in the first test.
            Assert.Throws<InvalidDataException>(() => b.WriteFromSegment<InvalidDataException>(new Segment<byte>(src)));
        }

        [Fact]
        public void SegmentBuffer_PullAppendsAtPosition()
        {
            var b = new SegmentBuffer<int>();
            var src = new[] { 10, 20, 30 };
            fixed (int* p = src) b.Pull(new NativeBuffer<int>(p, 3));
            Assert.Equal(3, b.Position);
            Assert.Equal(new[] { 10, 20, 30 }, b.buffer.Window.Items.AsSpan(0, b.GetLength()).ToArray());
        }

        [Fact]
        public void NativeBuffer_FillStoresValueInWordsAndTail()
        {
            var data = new byte[13];
            Array.Fill(data, (byte)0xFF);
            // 13 bytes cannot all go into whole words, so the tail must be filled too; starting
            // from 0xFF shows every byte was written.
            fixed (byte* p = data) new NativeBuffer<byte>(p, 13).Fill(0x5A);
            Assert.All(data, d => Assert.Equal(0x5A, d));
        }

        [Fact]
        public void NativeBuffer_CopyWithStrideWritesReversedBlocksIntoThis()
        {
            var src = new[] { 1, 2, 3, 4, 5, 6, 7 };
            var dst = new int[6];
            fixed (int* s = src) fixed (int* d = dst)
                new NativeBuffer<int>(d, 6).CopyWithStride(new NativeBuffer<int>(s, 7), 2);
            // Blocks of 2 from the source, {1,2} {3,4} {5,6}, land in reverse block order; the 7th
            // source item does not fit and is skipped.
            Assert.Equal(new[] { 5, 6, 3, 4, 1, 2 }, dst);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, src);
        }

        [Fact]
        public void NativeBuffer_CopiesToAndFromSegments()
        {
            var data = new[] { 1, 2, 3, 4 };
            fixed (int* p = data)
            {
                var nb = new NativeBuffer<int>(p, 4);
                Assert.Equal(data, nb.ToManagedBuffer().Items);
                var target = new Segment<int>(new int[5]) { Start = 1, End = 3 };
                // Only the window items 1 and 2 of the target change.
                nb.CopyTo(target);
                Assert.Equal(new[] { 0, 1, 2, 0, 0 }, target.Items);
                // CopyFrom returns the number copied, 2, overwriting the first two pinned items,
                // which the check after the fixed block confirms.
                Assert.Equal(2, nb.CopyFrom(new Segment<int>(new[] { 8, 9 })));
                Assert.Equal(0, new NativeBuffer<int>(p, 0).ToManagedBuffer().Count());
            }
            Assert.Equal(new[] { 8, 9, 3, 4 }, data);
        }

        [Fact]
        public void NativeBuffer_EnumeratorAdvancesToLimit()
        {
            var data = new long[3];
            fixed (long* p = data)
            {
                IDisposableCursor e = new NativeBuffer<long>(p, 3).GetEnumerator();
                var n = 0;
                while (n < 9 && e.TryAdvance()) n++;
                Assert.Equal(3, n);
                Assert.False(e.TryAdvance());
            }
        }

        /// <summary>
        /// Cumulative weights are 1, 2, 4, 5: 0.5 falls below 1 (index 0), 3.5 lies between 2 and 4
        /// (index 2), and 5.0, equal to the total, still gives the last index 3.
        /// </summary>
        [Theory]
        [InlineData(0.5, 0)]
        [InlineData(3.5, 2)]
        [InlineData(5.0, 3)]
        public void PickWeightedIndex_FallsWhereTheDrawLands(double draw, int expected)
        {
            var weights = new Segment<double>(new[] { 1.0, 1.0, 2.0, 1.0 });
            Assert.Equal(expected, new Fixed(draw).PickWeightedIndex(weights));
        }

        [Fact]
        public void FindRange_ReturnsNeighboursOfFirstGreater()
        {
            var keys = new Segment<Key>(new[] { new Key(1), new Key(3), new Key(5) });
            // For 3, the first greater key is 5 at index 2, with index 1 before it; the test
            // expects -93 on any side that has no index, as for 0, 9 and the empty segment.
            keys.FindRange(3, out var before, out var after);
            Assert.Equal((1, 2), (before, after));
            keys.FindRange(0, out before, out after);
            Assert.Equal((-93, 0), (before, after));
            keys.FindRange(9, out before, out after);
            Assert.Equal((2, -93), (before, after));
            new Segment<Key>(new Key[0]).FindRange(1, out before, out after);
            Assert.Equal((-93, -93), (before, after));
        }

        [Fact]
        public void IndexOfUInt16_IsRelativeToTheWindow()
        {
            // With Start 1 the window is 1, 2, 7, 3, so the first 7 is at window index 2, not
            // array index 0.
            var s = new Segment<ushort>(new ushort[] { 7, 1, 2, 7, 3 }) { Start = 1 };
            Assert.Equal(2, s.IndexOfUInt16(7));
            Assert.Equal(-1, s.IndexOfUInt16(9));
        }

        [Fact]
        public void ToKeysSortedByValue_OrdersKeysByValue()
        {
            var map = new Dictionary<string, int> { ["c"] = 3, ["a"] = 1, ["b"] = 2 };
            Assert.Equal(new[] { "a", "b", "c" }, map.ToKeysSortedByValue());
        }

        [Fact]
        public void ContentEquals_ComparesCountThenItemsInOrder()
        {
            Assert.True(new List<int> { 1, 2 }.ContentEquals(new List<int> { 1, 2 }));
            Assert.False(new List<int> { 1, 2 }.ContentEquals(new List<int> { 2, 1 }));
            Assert.False(new List<int> { 1, 2 }.ContentEquals(new List<int> { 1 }));
        }

        [Fact]
        public void OrderedMap_IndexesSortedKeys()
        {
            // Keys are kept sorted as 1, 3, 5, whatever the insertion order.
            var map = new OrderedMap<int, string> { [5] = "e", [1] = "a", [3] = "c" };
            Assert.Equal(3, map.KeyAt(1));
            Assert.Equal("e", map.ValueAt(2));
            // EnsureKey leaves an existing key as it is and inserts a missing one with a default
            // value, here null between 3 and 5.
            map.EnsureKey(3);
            map.EnsureKey(4);
            Assert.Equal(new[] { "a", "c", null, "e" }, map.Values);
            // An empty map gives the default key instead of throwing.
            Assert.Equal(0, new OrderedMap<int, int>().KeyAt(0));
        }

        [Fact]
        public void TransferTo_ShrinksBothSegments()
        {
            var src = new ArraySegment<int>(new[] { 1, 2, 3 });
            var dest = new ArraySegment<int>(new int[2]);
            // Moves min(3, 2) = 2 items: the source advances to offset 2 with 1 left, and the
            // destination is used up.
            Assert.Equal(2, ArraySegmentExtensions.TransferTo(ref src, ref dest));
            Assert.Equal((1, 2, 0), (src.Count, src.Offset, dest.Count));
            dest = new ArraySegment<int>(new int[5]);
            // The last item, 3, goes to the new destination's start, which then has offset 1 and 4
            // items left.
            Assert.Equal(1, ArraySegmentExtensions.TransferTo(ref src, ref dest));
            Assert.Equal((0, 1, 4, 3), (src.Count, dest.Offset, dest.Count, dest.Array[0]));
        }

        [Fact]
        public void CloneItems_CopiesEachItem()
        {
            var items = new ItemCollection<Node> { new Node { Value = 4 } };
            var clone = ListExtensions.CloneItems(items);
            // Each item is cloned, so the copy is a different object with the same Value.
            Assert.NotSame(items[0], clone[0]);
            Assert.Equal(4, clone[0].Value);
        }
    }
}
