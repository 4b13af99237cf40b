/*
 * Doubly linked list whose nodes come from, and go back to, a shared ObjectPool, so adding and
 * removing reuse node objects. add returns the node, and the caller later passes that node to
 * remove. Enumeration yields values in insertion order and skips nodes flagged disabled, which
 * stay linked in the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class PooledLinkedList<T> : IEnumerable<T>, IEnumerable
{
	private class Enumerator : IEnumerator<T>, IEnumerator, IDisposable
	{
		private readonly PooledLinkedListNode<T> startNode;

		/// <summary>
		/// nextNode is found before Current is read, so removing the current node inside a foreach
		/// does not end the loop.
		/// </summary>
		private PooledLinkedListNode<T> node;

		private PooledLinkedListNode<T> nextNode;

		private T curr;

		public T Current => curr;

		object IEnumerator.Current => Current;

		public Enumerator(PooledLinkedListNode<T> startNode)
		{
			this.startNode = startNode;
			nextNode = startNode;
		}

		public bool MoveNext()
		{
			while (nextNode != null && nextNode.disabled)
			{
				nextNode = nextNode.next;
			}
			if (nextNode == null)
			{
				return false;
			}
			node = nextNode;
			nextNode = node.next;
			// Disabled nodes are skipped, including a disabled head.
			while (nextNode != null && nextNode.disabled)
			{
				nextNode = nextNode.next;
			}
			curr = ((node != null) ? node.value : default(T));
			return true;
		}

		/// <summary>
		/// Rewinds to the head captured when the enumerator was created, not to the list's current
		/// head.
		/// </summary>
		public void Reset()
		{
			nextNode = startNode;
			node = null;
		}

		void IDisposable.Dispose()
		{
		}
	}

	private readonly ObjectPool<PooledLinkedListNode<T>> pool;

	public PooledLinkedListNode<T> head;

	public PooledLinkedListNode<T> tail;

	public PooledLinkedList(ObjectPool<PooledLinkedListNode<T>> pool)
	{
		this.pool = pool;
	}

	/// <summary>
	/// On an empty list the new node becomes both head and tail. Adding B to [A] links A.next to B
	/// and makes B the tail.
	/// </summary>
	public PooledLinkedListNode<T> add(T value)
	{
		PooledLinkedListNode<T> pooledLinkedListNode = pool.spawn();
		pooledLinkedListNode.value = value;
		pooledLinkedListNode.previous = tail;
		pooledLinkedListNode.next = null;
		pooledLinkedListNode.disabled = false;
		if (tail != null)
		{
			tail.next = pooledLinkedListNode;
		}
		if (head == null)
		{
			head = pooledLinkedListNode;
		}
		return tail = pooledLinkedListNode;
	}

	/// <summary>
	/// The node must belong to this list. Removing the head of [A,B] makes B the head with a null
	/// previous link.
	/// </summary>
	public void remove(PooledLinkedListNode<T> node)
	{
		if (node.previous != null)
		{
			node.previous.next = node.next;
		}
		if (node.next != null)
		{
			node.next.previous = node.previous;
		}
		if (node == head)
		{
			head = node.next;
		}
		if (node == tail)
		{
			tail = node.previous;
		}
		node.previous = null;
		node.next = null;
		// The value is reset before pooling so a reused node keeps no reference to old data.
		node.value = default(T);
		pool.recycle(node);
	}

	public IEnumerator<T> GetEnumerator()
	{
		return new Enumerator(head);
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
