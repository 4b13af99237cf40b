/*
 * Pool on a Stack: spawn reuses the most recently recycled item or builds a new one.
 */
using System.Collections.Generic;

public class ObjectPool<T> where T : new()
{
	private const int MAX_POOL_SIZE = 200;

	private readonly Stack<T> items;

	public int MaxPoolSize { get; set; }

	public ObjectPool()
		: this(200)
	{
	}

	public ObjectPool(int maxPoolSize)
	{
		MaxPoolSize = maxPoolSize;
		items = (maxPoolSize > 0) ? new Stack<T>(maxPoolSize) : new Stack<T>();
	}

	public T spawn()
	{
		if (items.Count > 0)
		{
			return items.Pop();
		}
		return new T();
	}

	public void recycle(T item)
	{
		// A negative MaxPoolSize keeps every item and zero keeps none; otherwise items beyond the
		// limit are dropped.
		if (MaxPoolSize < 0 || items.Count < MaxPoolSize)
		{
			items.Push(item);
		}
	}
}
