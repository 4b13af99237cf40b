/*
 * Defines the shapes commands travel in: a serializer that maps commands to byte arrays and back,
 * a mouse raycast hit result, and buffered commands tracked by context id, timeout and force-flush
 * need, each stored with a last-change time.
 */
using UnityEngine;
using UnityEngine.Assertions;

public interface ICommandSerializer
{
	void registerCommandType<T>() where T : AbstractCommand;

	byte[] serialize(AbstractCommand command);

	AbstractCommand deserialize(byte[] message);
}
public struct BuilderMousePositionInfo
{
	public bool hitSomething;
	public GameObject hitObject;
	public Vector3 hitPosition;
	public Vector3 hitNormal;
	public float hitDistance;
	public int hitLayerMask;
}
public interface IBufferedCommand
{
	uint getContextId();

	float getTimeout();

	bool hasTimedOut { get; }

	bool requiresForceFlush();

	void setTimedOut();

	AbstractCommand getCommand();
}
public struct BufferedCommandData
{
	public IBufferedCommand command;
	public float lastChange;
}
