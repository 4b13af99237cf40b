/*
 * Keeps a snapshot of a Transform's position, rotation and matrices so reads and point conversions
 * avoid querying the Transform. Each instance registers with CachedTransformSynchronizer under its
 * Transform. syncRead refreshes the snapshot when Unity's hasChanged flag is set. Because it
 * clears that flag, it also force-refreshes every other cache registered on the same Transform.
 */
using System.Collections.Generic;
using UnityEngine;

public class CachedTransform
{
	public CachedTransform(Transform transform)
	{
		this.linkedTransform = transform;
		// Setting the flag makes the first syncRead copy the current values.
		this.linkedTransform.hasChanged = true;
		this.syncRead(false);
		CachedTransformSynchronizer.Instance.addAssoc(transform, this);
	}

	public bool isValid()
	{
		return !this.hasBeenKilled && this.linkedTransform != null;
	}

	public void kill()
	{
		CachedTransformSynchronizer.Instance.removeAssoc(this.linkedTransform, this);
		this.linkedTransform = null;
		this.hasBeenKilled = true;
	}

	public void syncRead(bool force = false)
	{
		if (this.linkedTransform.hasChanged || force)
		{
			this.linkedTransform.hasChanged = false;
			this.__position = this.linkedTransform.position;
			this.__rotation = this.linkedTransform.rotation;
			this.__localToWorldMatrix = this.linkedTransform.localToWorldMatrix;
			this.__worldToLocalMatrix = this.linkedTransform.worldToLocalMatrix;
			this.__parent = this.linkedTransform.parent;
			if (!force)
			{
				// Clearing hasChanged hides the change from other caches on this Transform, so
				// they are refreshed here. Passing force stops them from recursing back.
				using (List<CachedTransform>.Enumerator enumerator = CachedTransformSynchronizer.Instance.getCachedTransforms(this.linkedTransform).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						CachedTransform cachedTransform = enumerator.Current;
						if (cachedTransform != this)
						{
							cachedTransform.syncRead(true);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Replaces the snapshot with an attraction transform's matrix: its inverse gives worldToLocal
	/// and the image of the local origin gives position. hasChanged is left alone, so a later
	/// syncRead that sees the flag overwrites these values.
	/// </summary>
	public void copyFrom(AttractionTransform attractionTransform)
	{
		this.__localToWorldMatrix = attractionTransform.localToWorldMatrix;
		this.__worldToLocalMatrix = this.__localToWorldMatrix.inverse;
		this.__position = this.__localToWorldMatrix.MultiplyPoint(Vector3.zero);
		this.__rotation = this.__localToWorldMatrix.rotation;
	}

	public Transform linkedTransform { get; private set; }

	public bool hasBeenKilled { get; private set; }

	public Vector3 position
	{
		get
		{
			return this.__position;
		}
	}

	public Quaternion rotation
	{
		get
		{
			return this.__rotation;
		}
	}

	public Matrix4x4 localToWorldMatrix
	{
		get
		{
			return this.__localToWorldMatrix;
		}
	}

	public Matrix4x4 worldToLocalMatrix
	{
		get
		{
			return this.__worldToLocalMatrix;
		}
	}

	public Vector3 eulerAngles
	{
		get
		{
			return this.rotation.eulerAngles;
		}
	}

	public Vector3 right
	{
		get
		{
			return this.rotation * Vector3.right;
		}
	}

	public Vector3 up
	{
		get
		{
			return this.rotation * Vector3.up;
		}
	}

	public Vector3 forward
	{
		get
		{
			return this.rotation * Vector3.forward;
		}
	}

	/// <summary>
	/// Both conversions use the matrix from the last sync or copyFrom, so they lag behind any
	/// unsynced Transform change.
	/// </summary>
	public Vector3 InverseTransformPoint(Vector3 position)
	{
		return this.__worldToLocalMatrix.MultiplyPoint3x4(position);
	}

	public Quaternion InverseTransformRotation(Quaternion rotation)
	{
		return Quaternion.Inverse(this.__rotation) * rotation;
	}

	public Vector3 TransformPoint(Vector3 position)
	{
		return this.__localToWorldMatrix.MultiplyPoint3x4(position);
	}

	private Vector3 __position;

	private Quaternion __rotation;

	private Transform __parent;

	private Matrix4x4 __localToWorldMatrix;

	private Matrix4x4 __worldToLocalMatrix;
}
