// Stand-in for the NGUI library: BetterList<T>, a growable list whose backing array is open to the caller.
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
	/// <summary> The backing array; only the first 'size' entries are in use. </summary>
	public T[] buffer;
	public int size = 0;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public void Add (T item)
	{
		if (buffer == null || size == buffer.Length)
		{
			T[] grown = new T[buffer == null ? 32 : buffer.Length * 2];
			if (buffer != null) System.Array.Copy(buffer, grown, size);
			buffer = grown;
		}
		buffer[size++] = item;
	}

	/// <summary> Empties the list and keeps the array for reuse. </summary>
	public void Clear () { size = 0; }

	public T[] ToArray ()
	{
		T[] copy = new T[size];
		if (size > 0) System.Array.Copy(buffer, copy, size);
		return copy;
	}

	public IEnumerator<T> GetEnumerator ()
	{
		for (int i = 0; i < size; ++i) yield return buffer[i];
	}

	IEnumerator IEnumerable.GetEnumerator () { return GetEnumerator(); }
}
