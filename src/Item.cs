/*
 * Represents an object that can be held, dropped or thrown, with animated scaling for showing,
 * hiding and killing. Dropping and tossing check the landing block; anything but a non-entrance
 * path kills the item. A toss runs two coroutines together: a Unity coroutine animates the visible
 * arc, and a fixed coroutine on ObjectEventManager advances tossProgress, decides the landing and
 * stops the arc. Toss state is saved only in multiplayer, and eventFixedStart either resumes a
 * saved toss or re-checks a saved drop. Subclasses hook in through the empty onPickup, onDrop,
 * onPutInHand, onHide and onShow methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class Item : SerializedMonoBehaviour, IExtractString, IFixedStartEvent, IEventedObject
{
	protected virtual void onPickup()
	{
	}

	protected virtual void onDrop()
	{
	}

	public virtual void onPutInHand(Hand hand)
	{
	}

	protected virtual void onHide()
	{
	}

	protected virtual void onShow()
	{
	}

	public CachedTransform cachedTransform { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		this.cachedTransform = new CachedTransform(base.transform);
		this.handle = base.transform.Find("handle");
	}

	public override void Initialize()
	{
		base.Initialize();
		this.cachedTransform.syncRead(false);
	}

	/// <summary>
	/// A dropped item that is not mid-toss is re-checked against the block under it and killed if
	/// that block is no longer a valid landing spot. A saved mid-toss item restarts both coroutines
	/// with the default axis; tossProgress keeps its saved value, but the visual arc starts again
	/// from t = 0.
	/// </summary>
	public virtual void eventFixedStart()
	{
		if (this.hasBeenDropped && !this.isTossing) {
			Block block = this.gameController.park.blockData.getBlock(base.transform.position);
			if (this.isValidLandingBlock(block)) {
				this.onDrop();
			} else {
				this.Kill();
			}
		} else if (this.isTossing) {
			this.continueTossProgress(Vector3.one);
		}
	}

	/// <summary>
	/// Places the item so its handle lands on the parent's origin. The inverse handle rotation
	/// undoes the handle's tilt. Translating by the negated handle offset in the item's own, now
	/// rotated, space then moves the handle onto the origin. Without a handle, the item sits at the
	/// origin unrotated.
	/// </summary>
	public void positionToHandle(Transform parent)
	{
		if (this.handle != null) {
			base.transform.localRotation = Quaternion.Inverse(this.handle.localRotation);
			base.transform.localPosition = Vector3.zero;
			base.transform.Translate(-this.handle.localPosition);
		} else {
			base.transform.localPosition = Vector3.zero;
			base.transform.localRotation = Quaternion.identity;
		}
	}

	public virtual void show(bool showImmediately = false)
	{
		// Acts only if a show or hide animation is running or the object is inactive, so calling
		// it on a visible item does nothing. The animation is skipped if the object is still
		// inactive in the hierarchy, because coroutines cannot start on it.
		if (this.hideShowCoroutine != null || !base.gameObject.activeSelf) {
			if (this.hideShowCoroutine != null) {
				base.StopCoroutine(this.hideShowCoroutine);
				this.hideShowCoroutine = null;
			}
			base.gameObject.SetActive(true);
			if (!showImmediately && base.gameObject.activeInHierarchy) {
				this.hideShowCoroutine = base.StartCoroutine(this.animateShow());
			}
			this.onShow();
		}
	}

	public virtual void hide(bool hideImmediately = false)
	{
		// Skipped during a kill animation so the kill cannot be cut short. An immediate hide
		// resets the scale to one, because it may interrupt a scale animation partway.
		if (!this.isBeingKilled && base.gameObject.activeSelf) {
			if (this.hideShowCoroutine != null) {
				base.StopCoroutine(this.hideShowCoroutine);
				this.hideShowCoroutine = null;
			}
			if (!hideImmediately && base.gameObject.activeInHierarchy) {
				this.hideShowCoroutine = base.StartCoroutine(this.animateHide(false, 0f, false));
			} else {
				base.gameObject.SetActive(false);
				base.transform.localScale = Vector3.one;
			}
			this.onHide();
		}
	}

	public void animatedKill(float delay = 0f)
	{
		this.isBeingKilled = true;
		Renderer itemRenderer = base.gameObject.GetComponent<Renderer>();
		// If nothing could be watched, because the object is inactive or its renderer is off
		// screen, the item is killed at once. Otherwise every coroutine on this component stops,
		// including a toss arc, and the shrink animation ends in Kill.
		if (!base.gameObject.activeInHierarchy || (!(itemRenderer == null) && !itemRenderer.isVisible)) {
			this.Kill();
		} else {
			base.StopAllCoroutines();
			base.StartCoroutine(this.animateHide(true, delay, false));
		}
	}

	public virtual Vector3 getPickupPosition()
	{
		return this.cachedTransform.position;
	}

	public void hideAndKeepActive(bool hideImmediately = false)
	{
		// Unlike hide, this keeps the GameObject active and only switches its renderers off, so
		// its scripts keep running.
		if (hideImmediately) {
			this.disableRenderers();
		} else {
			if (this.hideShowKeepActiveCoroutine != null) {
				base.StopCoroutine(this.hideShowKeepActiveCoroutine);
			}
			this.hideShowKeepActiveCoroutine = base.StartCoroutine(this.animateHide(false, 0f, true));
		}
	}

	public void showActiveAndHidden(bool showImmediately = false)
	{
		if (showImmediately) {
			this.enableRenderers();
		} else {
			if (this.hideShowKeepActiveCoroutine != null) {
				base.StopCoroutine(this.hideShowKeepActiveCoroutine);
			}
			this.enableRenderers();
			base.transform.localScale = Vector3.zero;
			this.hideShowKeepActiveCoroutine = base.StartCoroutine(this.animateShow());
		}
	}

	protected IEnumerator animateShow()
	{
		float t = 0f;
		while (t < 1f)
		{
			// At 3 units per second, t reaches 1 in about a third of a second whatever the frame
			// rate, and the clamp stops it at exactly 1.
			t = Mathf.Clamp01(t + Time.deltaTime * 3f);
			base.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t);
			yield return null;
		}
		yield break;
	}

	protected IEnumerator animateHide(bool kill, float delay = 0f, bool keepActive = false)
	{
		if (delay != 0f) {
			yield return new WaitForSeconds(delay);
		}
		// Starting from the current scale lets a hide take over smoothly from a half-finished
		// show. That scale is restored afterwards, so the hidden item keeps the scale it had when
		// hiding began.
		Vector3 startScale = base.transform.localScale;
		Vector3 targetScale = this.getAnimateHideTargetScale();
		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.deltaTime * 3f);
			base.transform.localScale = Vector3.Lerp(startScale, targetScale, t);
			yield return null;
		}
		if (kill) {
			this.Kill();
		} else if (keepActive) {
			this.disableRenderers();
			base.transform.localScale = startScale;
		} else {
			base.gameObject.SetActive(false);
			base.transform.localScale = startScale;
		}
		yield break;
	}

	protected void disableRenderers()
	{
		// Only renderers on active objects are found here, whereas enableRenderers also includes
		// inactive children.
		foreach (Renderer renderer in base.GetComponentsInChildren<Renderer>()) {
			renderer.enabled = false;
		}
	}

	protected void enableRenderers()
	{
		foreach (Renderer renderer in base.GetComponentsInChildren<Renderer>(true)) {
			renderer.enabled = true;
		}
	}

	protected virtual Vector3 getAnimateHideTargetScale()
	{
		return Vector3.zero;
	}

	public void toss(Vector3 to, bool killWhenDone = false)
	{
		this.toss(to, Vector3.one, killWhenDone);
	}

	public void toss(Vector3 to, Vector3 rotationAxis, bool killWhenDone = false)
	{
		this.stopTossProgress();
		Block block = this.gameController.park.blockData.getBlock(to);
		if (block != null) {
			to.y = block.getTopSideY(to) + 0.025f;
		}
		// A missing or invalid landing block forces the toss to end in a kill.
		killWhenDone |= !this.isValidLandingBlock(block);
		this.isTossing = true;
		this.tossFromPosition = base.transform.position;
		this.tossToPosition = to;
		this.tossProgress = 0f;
		this.tossDestroy = killWhenDone;
		if (!CommandController.Instance.isInMultiplayerMode()) {
			// Outside multiplayer the toss fields are not saved, so an item that will be killed is
			// also left out of saves.
			this.dontSerialize |= killWhenDone;
		}
		if (!killWhenDone) {
			// The item is marked as dropped up front. A single-player save taken mid-toss stores
			// the landing point, so on reload the item is a dropped item that eventFixedStart
			// validates.
			this.hasBeenDropped = true;
		}
		this.continueTossProgress(rotationAxis);
	}

	private void stopTossProgress()
	{
		if (this.tossInterpolationCoroutine != null) {
			base.StopCoroutine(this.tossInterpolationCoroutine);
			this.tossInterpolationCoroutine = null;
		}
		if (this.tossLogicCoroutine != null) {
			ObjectEventManager.Instance.stopFixedCoroutine(this.tossLogicCoroutine);
			this.tossLogicCoroutine = null;
		}
		this.isTossing = false;
		this.tossProgress = 0f;
	}

	private void continueTossProgress(Vector3 rotationAxis)
	{
		this.tossInterpolationCoroutine = base.StartCoroutine(this.interpolateToss(rotationAxis));
		this.tossLogicCoroutine = ObjectEventManager.Instance.startFixedCoroutine(this.tossLogicProgress());
	}

	private IEnumerator tossLogicProgress()
	{
		while (this.tossProgress < 1f)
		{
			// This always advances over one second, whatever the distance, while the visible arc
			// lasts min(distance, 1) seconds. For a distance of 0.5, the arc ends at 0.5 s and the
			// landing logic runs at 1 s.
			this.tossProgress = Mathf.Clamp01(this.tossProgress + Time.deltaTime / 1f);
			yield return null;
		}
		// Stops the arc if it is still running, so it cannot move the item after it has been
		// placed.
		if (this.tossInterpolationCoroutine != null) {
			base.StopCoroutine(this.tossInterpolationCoroutine);
			this.tossInterpolationCoroutine = null;
		}
		// The block is checked again because it may have changed since the toss began.
		if (this.tossDestroy || !this.isValidLandingBlock(this.gameController.park.blockData.getBlock(this.tossToPosition))) {
			this.Kill();
		} else {
			base.transform.position = this.tossToPosition;
			this.internalOnDropped();
			this.isTossing = false;
		}
		yield break;
	}

	private IEnumerator interpolateToss(Vector3 rotationAxis)
	{
		float dist = Vector3.Distance(this.tossFromPosition, this.tossToPosition);
		Vector3 rotation = rotationAxis;
		rotation.x *= UnityEngine.Random.value * 270f;
		rotation.y *= UnityEngine.Random.value * 270f;
		rotation.z *= UnityEngine.Random.value * 270f;
		float duration = Mathf.Min(dist, 1f);
		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.deltaTime / duration);
			float x = Mathf.Lerp(this.tossFromPosition.x, this.tossToPosition.x, t);
			float z = Mathf.Lerp(this.tossFromPosition.z, this.tossToPosition.z, t);
			float arcOffset = Mathf.Lerp(-duration, duration, t);
			// This adds a parabola on top of the straight line. Its height is dist² − arcOffset², where arcOffset
			// runs from −duration to duration. For a distance of 0.5, the height peaks at 0.25 at
			// the midpoint and is 0 at both ends. For a distance of 2, duration is 1 and the ends
			// sit 3 units above the line.
			float y = Mathf.Lerp(this.tossFromPosition.y, this.tossToPosition.y, t) + (-Mathf.Pow(arcOffset, 2f) + Mathf.Pow(dist, 2f));
			if (this.isTossing) {
				base.transform.position = new Vector3(x, y, z);
			}
			base.transform.Rotate(rotation * Time.deltaTime);
			yield return null;
		}
		// When a toss will end in a kill, its mesh renderers are hidden as soon as the arc ends,
		// until the logic coroutine kills the item.
		if (this.tossDestroy) {
			foreach (MeshRenderer meshRenderer in base.GetComponentsInChildren<MeshRenderer>()) {
				meshRenderer.enabled = false;
			}
		}
		yield break;
	}

	public void drop(Vector3 dropPosition)
	{
		// Cancels any toss first, so its coroutines cannot move or kill the item after the drop.
		this.stopTossProgress();
		Block block = this.gameController.park.blockData.getBlock(dropPosition);
		if (this.isValidLandingBlock(block)) {
			base.transform.position = dropPosition;
			this.internalOnDropped();
		} else {
			this.Kill();
		}
	}

	public void pickup()
	{
		this.stopTossProgress();
		this.hasBeenDropped = false;
		this.onPickup();
	}

	private void internalOnDropped()
	{
		this.hasBeenDropped = true;
		this.onDrop();
		this.cachedTransform.syncRead(false);
	}

	public virtual bool isValidLandingBlock(Block block)
	{
		return block != null && block is Path && !(block is GuestEntrance);
	}

	public string getUnlocalizedName()
	{
		return this.displayName;
	}

	public override string getName()
	{
		return I18N.GetParticularString("Item", this.displayName);
	}

	public string getColorizedName()
	{
		if (this.__colorizedName == null) {
			this.__colorizedName = "<color=#eb33ff>" + this.getName() + "</color>";
		}
		return this.__colorizedName;
	}

	public global::System.Collections.Generic.IEnumerable<object> extractString()
	{
		yield return new string[]
		{
			"Item",
			this.displayName
		};
		yield break;
	}

	public override Vector3 getPositionForSerialization()
	{
		// While the item is in flight, saves the landing point, so a reload never places it
		// mid-air.
		if (this.isTossing) {
			return this.tossToPosition;
		}
		return base.getPositionForSerialization();
	}

	public virtual float calculateValueFor(Person person)
	{
		return 0f;
	}

	public virtual float calculateInterestFor(Person person)
	{
		return 0f;
	}

	[SerializeField]
	private string displayName;

	/// <summary>
	/// True once the item rests on the ground. It is saved in every context but omitted when false,
	/// and eventFixedStart reads it.
	/// </summary>
	[Serialized]
	[DontSerializeIfValue(false)]
	protected bool hasBeenDropped;

	public bool interestingToLookAt;

	public bool isTwoHanded;

	public Hand.Side handSide = Hand.Side.RIGHT;

	protected Transform handle;

	protected Coroutine hideShowCoroutine;

	protected Coroutine hideShowKeepActiveCoroutine;

	protected bool isBeingKilled;

	[NonSerialized]
	private string __colorizedName;

	private Coroutine tossInterpolationCoroutine;

	private ObjectEventManager.FixedCoroutine tossLogicCoroutine;

	/// <summary>
	/// The toss fields below are saved only in multiplayer; isTossing, tossDestroy and tossProgress
	/// are omitted when they hold their default values.
	/// </summary>
	[Serialized]
	[DontSerializeIfValue(false)]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private bool isTossing;

	[Serialized]
	[DontSerializeIfValue(false)]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private bool tossDestroy;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private Vector3 tossFromPosition;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private Vector3 tossToPosition;

	[Serialized]
	[DontSerializeIfValue(0f)]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	private float tossProgress;

	private const float maxTossDuration = 1f;
}
