/*
 * Keeps the object registered with ObjectEventManager for update events across Awake, enable,
 * disable and destroy, and records its start rotation and child mesh renderer.
 * setShockwaveVelocity stores a velocity and clears the sleeping flag. A nested hidden singleton
 * timer accumulates a shared time.
 */
using UnityEngine;

public class WindSway : MonoBehaviour, IUpdateEvent, IEventedObject
{
	private Vector3 shockwaveVelocity;
	private Quaternion startRotation;
	private MeshRenderer meshRenderer;
	public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

	void Awake()
	{
		startRotation = transform.rotation;
		ObjectEventManager.add(this);
		meshRenderer = GetComponentInChildren<MeshRenderer>();
	}

	void OnDestroy()
	{
		if (ObjectEventManager.Exists) ObjectEventManager.remove(this);
	}

	void OnEnable()
	{
		ObjectEventManager.enable(this);
	}

	void OnDisable()
	{
		if (ObjectEventManager.Exists) ObjectEventManager.disable(this);
	}

	public void eventUpdate()
	{
	}

	bool sleeping = true;
	public void setShockwaveVelocity(Vector3 shockwaveVelocity)
	{
		this.shockwaveVelocity = shockwaveVelocity;
		sleeping = false;
	}

	private Vector3 shockwaveAcc = Vector3.zero;

	private class WindSwayTimer : MonoBehaviour
	{
		private static WindSwayTimer __instance;

		public float time { get; private set; }

		public static WindSwayTimer Instance
		{
			get
			{
				if (__instance == null)
				{
					__instance = new GameObject("WindSwayTimer") { hideFlags = HideFlags.HideAndDontSave }.AddComponent<WindSwayTimer>();
				}
				return __instance;
			}
		}

		void Update()
		{
			float delta = Time.deltaTime / 3f;
			if (GameController.Instance?.park?.weatherController != null)
			{
				// Wind strength 0 keeps the rate at a third of frame time and 1 or more doubles
				// it; at strength 0.5, a 0.03 s frame adds 0.01 × 1.5 = 0.015.
				delta *= Mathf.Lerp(1f, 2f, GameController.Instance.park.weatherController.windStrength);
			}
			time += delta;
		}

		void OnDestroy()
		{
			// Clearing the static lets Instance create a new timer after this one is destroyed.
			__instance = null;
		}
	}
}
