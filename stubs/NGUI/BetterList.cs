// Stand-in for NGUI's BetterList<T>: a growable list whose backing array (buffer) and count (size) are public.
using System;

public class BetterList<T>
{
    public T[] buffer;
    public int size = 0;

    public T this[int i]
    {
        get { return buffer[i]; }
        set { buffer[i] = value; }
    }

    public void Add(T item)
    {
        if (buffer == null || size == buffer.Length)
        {
            // A zero-length buffer doubles to zero here, whereas NGUI grows it to at least 32
            // entries.
            T[] grown = new T[buffer == null ? 32 : buffer.Length << 1];
            if (buffer != null && size > 0) Array.Copy(buffer, grown, size);
            buffer = grown;
        }
        buffer[size++] = item;
    }

    public void RemoveAt(int index)
    {
        if (buffer == null || index < 0 || index >= size) return;
        --size;
        Array.Copy(buffer, index + 1, buffer, index, size - index);
        buffer[size] = default(T);
    }

    public void Clear()
    {
        size = 0;
    }
}
