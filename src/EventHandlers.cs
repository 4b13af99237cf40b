/*
 * Declares two parameterless delegate types and the callback interfaces for object lifecycle
 * phases. The interfaces for the update, late update, fixed update and synchronized update phases
 * also carry a settable PooledLinkedListNode typed to that interface, so an object can hold a
 * separate node for each of those lists; the start phases have only their callback.
 */
using UnityEngine;

public abstract class EventHandlers
{
	public delegate void OnCustomizedNameChangedHandler();

	public delegate void OnSatisfactionRateChangedHandler();
}

public interface IUpdateEvent : IEventedObject
{
	PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }
	void eventUpdate();
}
public interface ILateUpdateEvent : IEventedObject
{
	PooledLinkedListNode<ILateUpdateEvent> lateUpdateListNode { get; set; }
	void eventLateUpdate();
}
public interface IFixedUpdateEvent : IEventedObject
{
	PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }
	void eventFixedUpdate();
}
public interface IStartEvent : IEventedObject
{
	void eventStart();
}
public interface IFixedLateStartEvent : IEventedObject
{
	void eventFixedLateStart();
}
public interface IFixedStartEvent : IEventedObject
{
	void eventFixedStart();
}
public interface ISynchronizedUpdateEvent : IEventedObject
{
	PooledLinkedListNode<ISynchronizedUpdateEvent> synchronizedUpdateListNode { get; set; }
	void eventSynchronizedUpdate();
}
