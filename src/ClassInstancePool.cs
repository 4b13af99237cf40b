/*
 * Keeps one stack of reusable instances per runtime type. getInstance pops from the stack for S or
 * builds a new S with its parameterless constructor. returnInstance pushes onto the stack for the
 * instance's own type, creating that stack with room for 40 if needed.
 */
using System.Collections.Generic;

public class ClassInstancePool<T>
{
	private Dictionary<System.Type, Stack<T>> instancePool = new Dictionary<System.Type, Stack<T>>();

	public S getInstance<S>() where S : T
	{
		Stack<T> value;
		lock (instancePool)
		{
			if (instancePool.TryGetValue(typeof(S), out value) && value.Count > 0)
			{
				lock (value)
				{
					return (S)value.Pop();
				}
			}
		}
		return (S)System.Activator.CreateInstance(typeof(S));
	}

	public void returnInstance(T instance)
	{
		if (instance == null)
		{
			return;
		}
		Stack<T> value;
		System.Type type = instance.GetType();
		lock (instancePool)
		{
			if (!instancePool.TryGetValue(type, out value))
			{
				value = new Stack<T>(40);
				instancePool.Add(type, value);
			}
		}
		lock (value)
		{
			value.Push(instance);
		}
	}

	public void clear()
	{
		instancePool.Clear();
	}
}
