/*
 * Pool on a ConcurrentStack: spawn reuses the last recycled item or builds a new one, and recycle
 * has no size limit.
 */
using System.Collections.Concurrent;

public class ConcurrentObjectPool<T> where T : new()
{
	private readonly ConcurrentStack<T> items = new ConcurrentStack<T>();

	public T spawn()
	{
		T result;
		if (items.TryPop(out result))
		{
			return result;
		}
		return new T();
	}

	public void recycle(T item)
	{
		items.Push(item);
	}
}
