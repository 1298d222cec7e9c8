using System;
using System.Collections;
using System.Collections.Generic;

namespace FendaDex.DataStructures
{
    /// <summary>
    ///     Simple FIFO Queue implementation with limited capacity. Yet does not have the same performance on
    ///     Enqueue/Remove operations complexity as Queue itself, this container allocates the memory all at once in
    ///     constructor, thereby avoiding frequent memory reallocation cost.
    /// </summary>
    /// <typeparam name="T">containers type</typeparam>
    public class LimitedQueue<T> : IEnumerable<T>
    {
        /// <summary>
        ///     Bool that represents whether this container has instantiated all of its elements and is now looping them on the
        ///     Add method
        /// </summary>
        private bool loop;

        /// <summary>
        ///     The index to the current element on the backing array, it points to the next index that will receive the item on
        ///     the Add method
        /// </summary>
        private int index;

        /// <summary>
        /// Fixed-size ring buffer; once full, each Add overwrites the oldest element.
        /// </summary>
        private readonly T[] data;

        /// <summary>
        ///     The limited capacity of this queue
        /// </summary>
        private readonly int capacity;

        /// <param name="capacity">the maximum storage</param>
        public LimitedQueue(int capacity)
        {
            // Zero capacity would make the modulo during enumeration divide by zero.
            if (capacity <= 0)
            {
                throw new ArgumentOutOfRangeException("capacity");
            }

            this.capacity = capacity;
            data = new T[capacity];
        }

        /// <summary>
        ///     Number of items on this queue
        /// </summary>
        public int Count
        {
            // Before the first wrap, index equals the number of items added.
            get { return loop ? capacity : index; }
        }

        private int FirstElementIndex
        {
            // Once wrapped, index points at the oldest element, the next slot to be overwritten.
            get { return loop ? index : 0; }
        }

        /// <summary>
        ///     Adds a new item at the end of the queue
        /// </summary>
        /// <param name="element"></param>
        public void Add(T element)
        {
            data[index] = element;

            index++;

            // loop stays set for good; e.g. capacity 3 after four Adds holds the last three,
            // oldest in slot 1.
            if (index >= capacity)
            {
                loop = true;
                index = 0;
            }
        }

        /// <summary>
		///     Returns a new enumerable for a sub sequence of elements in this container. If start and end happen to be
		///     the same this container will return an empty enumerable
		/// </summary>
		/// <param name="start">start index</param>
		/// <param name="end">end index</param>
		public IEnumerable<T> GetInterval(int start, int end)
        {
            if (start < 0)
                throw new ArgumentOutOfRangeException("start");
            // Indices are logical positions counted from the oldest element; end is exclusive.
            if (end > Count)
                throw new ArgumentOutOfRangeException("end");
            if (start > end)
                throw new ArgumentException("end must have greater index than start");
            // Arguments are checked eagerly here; the separate iterator defers only the element
            // reads.
            return GetIntervalLazy(start, end);
        }

        /// <summary>
        ///     Enumerates the container from first to last added to it
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            for (var i = 0; i < Count; i++)
            {
                // Maps logical position to slot, e.g. capacity 3, index 1, i = 2 gives slot 0.
                var realIndex = (i + FirstElementIndex) % capacity;
                yield return data[realIndex];
            }
        }

        private IEnumerable<T> GetIntervalLazy(int start, int end)
        {
            for (var i = start; i < end; i++)
            {
                var realIndex = (i + FirstElementIndex) % capacity;
                yield return data[realIndex];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
