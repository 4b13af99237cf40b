using System.Collections.Generic;

/// <summary>
/// A min-heap over a list: Insert and ExtractMin take log n steps, the smallest item by the
/// comparer comes out first. Items whose key changes while inside keep their place until taken.
/// </summary>
public class BinaryHeap<T>
{
	private readonly IComparer<T> comparer;

	public List<T> List { get; private set; }

	public int Count => List.Count;

	public BinaryHeap(int capacity, IComparer<T> comparer)
	{
		List = new List<T>(capacity);
		this.comparer = comparer;
	}

	public void Clear()
	{
		List.Clear();
	}

	public void Insert(T item)
	{
		List.Add(item);
		int i = List.Count - 1;
		while (i > 0)
		{
			int parent = (i - 1) / 2;
			if (comparer.Compare(List[i], List[parent]) >= 0)
			{
				break;
			}
			swap(i, parent);
			i = parent;
		}
	}

	public T ExtractMin()
	{
		T min = List[0];
		int last = List.Count - 1;
		List[0] = List[last];
		List.RemoveAt(last);

		int i = 0;
		while (true)
		{
			int left = 2 * i + 1;
			int right = left + 1;
			int smallest = i;
			if (left < List.Count && comparer.Compare(List[left], List[smallest]) < 0)
			{
				smallest = left;
			}
			if (right < List.Count && comparer.Compare(List[right], List[smallest]) < 0)
			{
				smallest = right;
			}
			if (smallest == i)
			{
				break;
			}
			swap(i, smallest);
			i = smallest;
		}
		return min;
	}

	private void swap(int a, int b)
	{
		T item = List[a];
		List[a] = List[b];
		List[b] = item;
	}
}
