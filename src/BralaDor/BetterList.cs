using System.Collections.Generic;

namespace BralaDor
{
    /// <summary>
    /// List over a growing array. Enumeration reads the live array by index, so items may be
    /// removed while it runs (the item after a removed one is then skipped).
    /// </summary>
    public class BetterList<T>
    {
        public T[] buffer = new T[8];

        public int size;

        public T this[int i]
        {
            get { return buffer[i]; }
            set { buffer[i] = value; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < size; i++)
            {
                yield return buffer[i];
            }
        }

        public void Add(T item)
        {
            if (size == buffer.Length)
            {
                System.Array.Resize(ref buffer, size * 2);
            }
            buffer[size++] = item;
        }

        /// <summary>
        /// Removes the first equal item; false when there is none.
        /// </summary>
        public bool Remove(T item)
        {
            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < size; i++)
            {
                if (comparer.Equals(buffer[i], item))
                {
                    size--;
                    System.Array.Copy(buffer, i + 1, buffer, i, size - i);
                    buffer[size] = default(T);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes and returns the last item; default when empty.
        /// </summary>
        public T Pop()
        {
            if (size == 0)
            {
                return default(T);
            }
            T item = buffer[--size];
            buffer[size] = default(T);
            return item;
        }

        /// <summary>
        /// The last item; default when empty.
        /// </summary>
        public T Peek()
        {
            return size == 0 ? default(T) : buffer[size - 1];
        }

        public bool Contains(T item)
        {
            return System.Array.IndexOf(buffer, item, 0, size) >= 0;
        }

        public T[] ToArray()
        {
            T[] items = new T[size];
            System.Array.Copy(buffer, items, size);
            return items;
        }
    }
}
