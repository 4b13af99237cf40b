/*
 * Base for collision volumes. It stores world position, rotation and scale, and tracks whether the
 * volume is registered with Collisions. It also sends collides on a BoundingVolume to the box or
 * mesh overload of the subclass. registerBoundingVolume first reads the transform once through
 * initialize and then adds the volume, while unregister, onKill and OnDestroy remove it. A
 * position change on a static, registered volume removes and re-adds it.
 */
using System;
using UnityEngine;

public abstract class BoundingVolume : MonoBehaviour, OnKillListener
{
	/// <summary>
	/// Values are bit flags. hasMask is true when any bit is shared: layers 5 (Selectable|Support)
	/// checked against 0x14 (Support|Terrain) gives 4, so it returns true.
	/// </summary>
	[Flags]
	public enum Layers
	{
		Selectable = 1,
		Buildvolume = 2,
		Support = 4,
		ViewBlocker = 8,
		Terrain = 0x10,
		SupportListener = 0x20
	}

	[EnumFlags]
	public Layers layers;

	/// <summary>
	/// When set, updatePosition calls are dropped, but setPosition still applies directly.
	/// </summary>
	protected bool manuallyPositioned;

	/// <summary>
	/// Starts true so that the first registerBoundingVolume adds the volume and repeated calls do
	/// not add it twice.
	/// </summary>
	private bool unregistered = true;

	private bool initialized;

	public bool isStatic = true;

	public Vector3 position { get; protected set; }

	public Vector3 scale { get; protected set; } = Vector3.one;

	public Quaternion rotation { get; protected set; }

	public SerializedMonoBehaviour serializedMonoBehaviour { get; private set; }

	public void setSerializedMonoBehaviour(SerializedMonoBehaviour smb)
	{
		serializedMonoBehaviour = smb;
	}

	public void registerBoundingVolume()
	{
		initialize();
		if (serializedMonoBehaviour == null)
		{
			serializedMonoBehaviour = GetComponentInParent<SerializedMonoBehaviour>();
		}
		if (unregistered)
		{
			Collisions.Instance?.addBoundingVolume(this);
			unregistered = false;
		}
	}

	private void initialize()
	{
		if (!initialized)
		{
			initialized = true;
			if (serializedMonoBehaviour == null)
			{
				serializedMonoBehaviour = GetComponentInParent<SerializedMonoBehaviour>();
			}
			updateFromTransformPosition();
		}
	}

	public void updateFromTransformPosition()
	{
		Matrix4x4 localToWorldMatrix = base.transform.localToWorldMatrix;
		// lossyScale comes from the world matrix, so it includes any scaling on parent transforms.
		updatePosition(base.transform.position, localToWorldMatrix.rotation, localToWorldMatrix.lossyScale);
	}

	public void updatePosition(Vector3 position, Quaternion rotation, Vector3 scale)
	{
		if (!manuallyPositioned)
		{
			setPosition(position, rotation, scale);
		}
	}

	public void onKill()
	{
		unregister();
	}

	public void unregister()
	{
		if (!unregistered)
		{
			unregistered = true;
			Collisions.Instance?.removeBoundingVolume(this);
		}
	}

	public void OnDestroy()
	{
		// Removal is skipped only while the game is quitting; if there is no GameController, the
		// volume still unregisters.
		if (!(GameController.Instance != null) || !GameController.Instance.isQuittingGame)
		{
			unregister();
		}
	}

	public bool hasMask(Layers checkMask)
	{
		return (layers & checkMask) > (Layers)0;
	}

	public bool collides(BoundingVolume boundingVolume)
	{
		if (boundingVolume is BoundingBox)
		{
			return collides((BoundingBox)boundingVolume);
		}
		if (boundingVolume is BoundingMesh)
		{
			return collides((BoundingMesh)boundingVolume);
		}
		// Volumes that are neither box nor mesh never collide.
		return false;
	}

	public void setManuallyPositioned()
	{
		manuallyPositioned = true;
	}

	public abstract bool collides(Ray ray, out float distance);

	public abstract bool collides(Ray ray, float maxDistance, out float distance);

	public abstract bool collides(Bounds bounds);

	public abstract bool collides(BoundingBox boundingBox);

	public abstract bool collides(BoundingMesh boundingMesh);

	public void setPosition(Vector3 position, Quaternion rotation)
	{
		this.position = position;
		this.rotation = rotation;
		onChangedPosition();
	}

	public void setPosition(Vector3 position, Quaternion rotation, Vector3 scale)
	{
		this.scale = scale;
		setPosition(position, rotation);
	}

	protected virtual void onChangedPosition()
	{
		// Removing and re-adding refreshes the volume's entry in Collisions. unregister sets the
		// flag to true, so it is set back to false afterwards. Non-static volumes are not
		// re-added.
		if (isStatic && !unregistered)
		{
			unregister();
			Collisions.Instance?.addBoundingVolume(this);
			unregistered = false;
		}
	}

	public abstract bool isVisible(Plane[] cameraFrustumPlanes);

	public abstract Bounds getBounds();
}
