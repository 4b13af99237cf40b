/*
 * Base component for game objects that the save system serializes and that can be selected and
 * killed. Initialize registers the object with the game controller's serialized set and the object
 * event manager. Kill, or a Unity destroy that bypasses Kill, undoes that registration through
 * onKill and notifies the OnKilled subscribers. Ids are assigned lazily, and only while the object
 * can be referenced. Highlight rendering gathers mesh renderers from this object and every object
 * it reports as belonging to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

[DisallowMultipleComponent]
public abstract class SerializedMonoBehaviour : Entity, ISerialized, IMouseSelectable, IStartEvent, IEventedObject
{
	public delegate void OnStartedHandler();
	public delegate void OnKilledHandler(SerializedMonoBehaviour smb);
	public delegate void OnDestroyedHandler();
	/// <summary>
	/// Reused on every kill so that collecting kill listeners allocates no new list.
	/// </summary>
	private List<OnKillListener> __onKillListenerResult = new List<OnKillListener>();
	/// <summary>
	/// Kept by deserialize so that subclasses can see which context restored them.
	/// </summary>
	protected SerializationContext deserializedFromContext;

	/// <summary>
	/// -1 means not yet stamped; Initialize replaces it with the park time, while a value already
	/// set is kept.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	public int spawnedAtTime { get; private set; } = -1;

	public bool dontSerialize { get; set; }

	public bool isPreview { get; set; }

	public bool isMultiplayerPreview { get; set; }

	public bool isBlueprint { get; set; }

	public bool hasBeenInitialized { get; private set; }

	protected bool isDestructible = true;

	public bool isDeserialized { get; protected set; }

	private string id = string.Empty;

	private bool loadedPrefabType;

	private Prefabs __prefabType;

	/// <summary>
	/// Excluded from Unity's own serialization but written by the game's serializer, in the
	/// multiplayer context only.
	/// </summary>
	[NonSerialized]
	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public uint objectID = 0;

	public event OnStartedHandler OnStarted;
	public event OnKilledHandler OnKilled;
	public event OnDestroyedHandler OnDestroyed;

	protected GameController gameController
	{
		get
		{
			return GameController.Instance;
		}
	}

	public bool hasBeenKilled { get; private set; }

	GameObject IMouseSelectable.gameObject
	{
		get
		{
			return this.gameObject;
		}
	}

	public virtual void serialize(SerializationContext context, Dictionary<string, object> values)
	{
	}

	public virtual void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		deserializedFromContext = context;
	}

	public static bool exists(SerializedMonoBehaviour smb)
	{
		// Null covers Unity's destroyed-object equality as well, so a reference to a destroyed
		// object also counts as gone.
		return smb != null && !smb.hasBeenKilled;
	}

	protected virtual void Awake()
	{
		// The true argument includes inactive children, so hidden volumes are also linked back to
		// this owner.
		BoundingVolume[] componentsInChildren = GetComponentsInChildren<BoundingVolume>(true);
		foreach (BoundingVolume val in componentsInChildren)
		{
			val.setSerializedMonoBehaviour(this);
		}
	}

	public virtual void Initialize()
	{
		if (hasBeenInitialized)
		{
			// A repeated call only logs a warning; the registration steps below still run again.
			UnityEngine.Debug.LogWarning("This has already been initialized! " + ToString());
		}
		hasBeenInitialized = true;
		if (!dontSerialize)
		{
			gameController.addSerializedObject(this);
		}
		// Previews never get a spawn time, so a preview keeps -1.
		if (spawnedAtTime == -1 && !isPreview)
		{
			spawnedAtTime = ParkInfo.ParkTime;
		}
		ObjectEventManager.add(this);
	}

	protected virtual Transform getInitialTransformParent()
	{
		return gameController.park.unclassifiedParent.transform;
	}

	protected virtual void Reset()
	{
	}

	public virtual void eventStart()
	{
		if (this.OnStarted != null)
		{
			this.OnStarted();
			// Clearing the event after invoking it means each subscriber runs at most once.
			this.OnStarted = null;
		}
	}

	public virtual void upgradeSavegame(SerializationContext context)
	{
	}

	protected virtual void OnDestroy()
	{
		// Teardown is skipped while quitting or loading, so registries are left alone during scene
		// unloads.
		if (!(gameController == null) && !gameController.isQuittingGame && !gameController.isLoadingGame)
		{
			// Covers a GameObject destroyed directly without Kill: onKill still cleans up, but
			// hasBeenKilled stays false and OnKillListener children are not called.
			if (hasBeenInitialized && !hasBeenKilled)
			{
				onKill();
			}
			if (this.OnDestroyed != null)
			{
				this.OnDestroyed();
			}
		}
	}

	protected virtual void onKill()
	{
		if (gameController != null)
		{
			gameController.removeSerializedObject(this);
		}
		if (!isPreview)
		{
			ObjectEventManager.remove(this);
		}
		if (this.OnKilled != null)
		{
			this.OnKilled(this);
		}
	}

	public virtual bool TryKill()
	{
		if (!hasBeenKilled && canBeDestroyed())
		{
			// Kill reruns the quitting and already-killed checks before destroying.
			Kill();
			return true;
		}
		return false;
	}

	public virtual void Kill()
	{
		if (!gameController.isQuittingGame && !hasBeenKilled)
		{
			// The kill work runs before Destroy, because Unity defers the actual destruction to
			// the end of the frame; OnDestroy then sees hasBeenKilled and does not run onKill a
			// second time.
			triggerOnKill();
			// A killed object stops being serializable, and so stops being referenceable too.
			dontSerialize = true;
			UnityEngine.Object.Destroy(gameObject);
		}
	}

	private void triggerOnKill()
	{
		if (!hasBeenKilled)
		{
			// Set before onKill, so a reentrant kill from a handler finds the flag already set and
			// returns.
			hasBeenKilled = true;
			onKill();
			GetComponentsInChildren(__onKillListenerResult);
			foreach (OnKillListener callback in __onKillListenerResult)
			{
				callback.onKill();
			}
		}
	}

	/// <summary>
	/// The T components in this object's children that belong to it, leaving out those under a
	/// nested SerializedMonoBehaviour such as an attached object.
	/// </summary>
	public IEnumerable<T> GetComponentsBySMB<T>() where T : Component
	{
		foreach (T component in GetComponentsInChildren<T>(true))
		{
			// GetComponentInParent starts at the component's own GameObject, so a component under
			// a nested SerializedMonoBehaviour resolves to that nested object and is skipped.
			if (component.GetComponentInParent<SerializedMonoBehaviour>(true) == this)
			{
				yield return component;
			}
		}
	}

	public void setCanBeDestroyed(bool isDestructible)
	{
		this.isDestructible = isDestructible;
	}

	public virtual bool canBeDestroyed()
	{
		return isDestructible;
	}

	public virtual bool canBeSelected()
	{
		return !isPreview;
	}

	public virtual bool requiresDestroyConfirmation()
	{
		bool goalCanceled;
		// The out flag is discarded; only the goal check's return value decides.
		return GameController.Instance.park.scenario.goals.buildingWillFailNoBuildingWhilePausingGoal(out goalCanceled);
	}

	public virtual bool canBeReferenced()
	{
		return canBeSerialized();
	}

	public virtual bool canBeSerialized()
	{
		// Both the runtime flag and a DontSerialize attribute on the concrete class, looked up
		// through the reflection cache, can block serialization.
		return !dontSerialize && ReflectionCache.getTypeCache(GetType()).attributeReflectionCache.getCustomAttribute(typeof(DontSerialize)) == null;
	}

	public virtual string getId()
	{
		// Non-referenceable objects keep the empty id; an id from setId, for example one restored
		// on load, is never replaced.
		if (canBeReferenced() && id == string.Empty)
		{
			id = Serializer.nextId(this);
		}
		return id;
	}

	public Prefabs getPrefabType()
	{
		if (!loadedPrefabType)
		{
			// Enum.Parse throws if the reference name isn't a Prefabs member; a successful result
			// is cached for later calls.
			__prefabType = (Prefabs)Enum.Parse(typeof(Prefabs), getReferenceName());
			loadedPrefabType = true;
		}
		return __prefabType;
	}

	public virtual Vector3 getPositionForSerialization()
	{
		return base.transform.position;
	}

	/// <summary>
	/// Subclasses add any attached objects here, so that highlighting and similar callers treat
	/// them as one unit.
	/// </summary>
	public virtual void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
	{
		objectsBelongingToThis.Add(this);
	}

	public List<Renderer> getRenderersToHighlight()
	{
		List<Renderer> list = new List<Renderer>();
		retrieveRenderersToHighlight(list);
		return list;
	}

	public void retrieveRenderersToHighlight(List<Renderer> renderers)
	{
		// The list is a shared static cache, cleared on each call, so its contents are only valid
		// until the next call.
		HighlightOverlayController.belongingObjectsCache.Clear();
		retrieveObjectsBelongingToThis(HighlightOverlayController.belongingObjectsCache);
		foreach (SerializedMonoBehaviour belongingObject in HighlightOverlayController.belongingObjectsCache)
		{
			Renderer[] componentsInChildren = belongingObject.GetComponentsInChildren<Renderer>();
			foreach (Renderer val in componentsInChildren)
			{
				if (val is MeshRenderer || val is SkinnedMeshRenderer)
				{
					// Renderers on layer 1 are left out of highlighting.
					if (val.gameObject.layer == 1)
					{
						continue;
					}
					SerializedMonoBehaviour componentInParent = val.GetComponentInParent<SerializedMonoBehaviour>();
					HappyBot componentInParent2 = val.GetComponentInParent<HappyBot>();
					SupportPaths componentInParent3 = val.GetComponentInParent<SupportPaths>();
					// A renderer is kept only if its nearest SerializedMonoBehaviour is this
					// belonging object and no HappyBot or SupportPaths lies above it.
					if (componentInParent == belongingObject && componentInParent2 == null && componentInParent3 == null)
					{
						renderers.Add(val);
					}
				}
			}
		}
	}

	public virtual SerializedMonoBehaviour getRootObject(ObjectSelectionTool.SelectionType selectionType)
	{
		return this;
	}

	public virtual Quaternion getRotationForSerialization()
	{
		return base.transform.rotation;
	}

	public virtual void setId(string id)
	{
		this.id = id;
	}

	public void setIsDeserialized(bool value)
	{
		isDeserialized = value;
	}

	public string getJSONString(SerializationContext serializationContext)
	{
		return MiniJSON.Json.Serialize(getSerializationData(serializationContext));
	}

	public Dictionary<string, object> getSerializationData(SerializationContext serializationContext)
	{
		return Serializer.serialize(serializationContext, this, null);
	}

	public virtual string getName()
	{
		return getReferenceName();
	}

	public virtual string getDescription()
	{
		return getName();
	}

	public bool onClicked()
	{
		return onOpenInfoWindow();
	}

	public virtual bool onOpenInfoWindow()
	{
		return false;
	}

	/// <summary>
	/// The Conditional attribute removes calls to this method outside editor builds.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	public void setDebugLoadData(string serializedString, int loadedFromLineNumber)
	{
	}

	[Conditional("UNITY_EDITOR")]
	public void setDebugLoadedSerializationID(int loadedSerializationID)
	{
	}

	public string getDebugData()
	{
		return ToString();
	}
}
