/*
 * Base component for one support piece; subclasses supply createInstanceObject,
 * registerSupportListeners and build. Initialize runs those three in order and then decides
 * visibility. rebuild repeats the same sequence inside a BuildableObject parent, removing and
 * re-adding its mouse colliders around the build, and registers listeners only while
 * boundingVolumeListeners is still null. A support deactivates itself whenever any of its bounding
 * volumes hits the build-volume layer. Both paths queue onSupportsMoved on every
 * ISupportsMovedListener among its parents through DelayedExecution.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Support : MonoBehaviour
{
	public List<BoundingVolume> boundingVolumeListeners
	{
		get;
		protected set;
	}
	public List<BoundingVolume> boundingVolumes
	{
		get;
		protected set;
	} = new List<BoundingVolume>();

	public GameObject supportTopGO;
	public GameObject supportBaseGO;
	public GameObject plopParticlesGO;
	[NonSerialized]
	public SerializedMonoBehaviour serializedMonoBehaviour;
	[NonSerialized]
	public Vector3 bottom;

	protected virtual void OnDestroy()
	{
	}

	public virtual bool rebuild()
	{
		var buildableObject = GetComponentInParent<BuildableObject>();
		if (buildableObject == null)
		{
			return false;
		}
		gameObject.SetActive(true);
		// Cleared before build so that isVisible checks only the volumes produced by this build.
		boundingVolumes.Clear();
		MouseCollisions.Instance.removeColliders(buildableObject, gameObject);
		createInstanceObject();
		if (boundingVolumeListeners == null)
		{
			registerSupportListeners();
		}
		var wasBuilt = build();
		hideUnhide(false);
		MouseCollisions.Instance.addColliders(buildableObject, gameObject, true);
		foreach (var supportsMovedListener in GetComponentsInParent<ISupportsMovedListener>())
		{
			DelayedExecution.add(supportsMovedListener.gameObject, supportsMovedListener.onSupportsMoved);
		}
		return wasBuilt;
	}

	protected virtual void registerSupportListeners()
	{
	}

	protected virtual bool build()
	{
		return false;
	}

	protected virtual void createInstanceObject()
	{
	}

	public virtual void Initialize()
	{
		this.createInstanceObject();
		this.registerSupportListeners();
		this.build();
		this.hideUnhide();
		foreach (var supportsMovedListener in GetComponentsInParent<ISupportsMovedListener>())
		{
			DelayedExecution.add(supportsMovedListener.gameObject, supportsMovedListener.onSupportsMoved);
		}
	}

	public virtual void animateSpawn(float delay)
	{
		var scaleSupportAnimation = gameObject.AddComponent<SupportScaleAnimator>();
		scaleSupportAnimation.bottom = this.bottom;
		scaleSupportAnimation.delay = delay;
		scaleSupportAnimation.plopParticlesGO = plopParticlesGO;
	}

	/// <summary>
	/// An empty boundingVolumes list counts as visible.
	/// </summary>
	protected virtual bool isVisible()
	{
		foreach (var bounding in boundingVolumes)
		{
			if (Collisions.Instance.check(bounding, BoundingVolume.Layers.Buildvolume))
			{
				return false;
			}
		}
		return true;
	}

	public virtual void setBottom(Vector3 bottom)
	{
		this.bottom = bottom;
	}

	public virtual void onNewPossiblyCollidingObjectBuilt()
	{
		this.hideUnhide(true);
	}

	/// <summary>
	/// In this class only onNewPossiblyCollidingObjectBuilt passes true. The flag is handed on to
	/// the visibility hooks.
	/// </summary>
	protected virtual void hideUnhide(bool collisionsChanged = false)
	{
		if (!isVisible())
		{
			gameObject.SetActive(false);
			onBecameInvisible(collisionsChanged);
			return;
		}

		gameObject.SetActive(true);
		onBecameVisible(collisionsChanged);
	}

	protected virtual void onBecameInvisible(bool collidesWithNewObject)
	{
	}

	protected virtual void onBecameVisible(bool collisionsChanged)
	{
	}
}
