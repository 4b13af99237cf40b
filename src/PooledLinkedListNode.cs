/// <summary>
/// A list node with links in both directions, a value, and a flag that makes enumeration skip it.
/// </summary>
public class PooledLinkedListNode<T>
{
	public PooledLinkedListNode<T> previous;

	public PooledLinkedListNode<T> next;

	public bool disabled;

	public T value;
}
