/*
 * Simulates a balloon a person carries: a spring on a string tied to attachedTo, drawn with a line
 * renderer. OnEnable registers it with ObjectEventManager and OnDisable unregisters it, so
 * eventFixedUpdate runs only while the component is enabled; that is how off-screen attached
 * balloons stop updating. Each fixed step moves the balloon toward its attachment, or bobs it when
 * attachment physics is off, and updates the string and squash-stretch scale. Clicking pokes an
 * attached balloon, and three pokes knock it away. Clicking a free one pops it. Detached balloons
 * float up on a ConstantForce and are killed after 10 seconds, or once above height 30.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Balloon : OngoingEffectProduct, IFixedUpdateEvent, IEventedObject
{
	/// <summary>
	/// Handlers receive the balloon being detached; detach invokes them once and then clears the
	/// event.
	/// </summary>
	public new delegate void OnDetachedHandler(Balloon balloon);

	public const float defaultStringLength = 0.15f;

	public const float defaultStringForce = 30f;

	/// <summary>
	/// These three defaults only apply when createDefaultRigidbody has to add a new Rigidbody; an
	/// existing one keeps its own settings.
	/// </summary>
	public new float defaultMass = 1f;

	public float defaultAngularDrag = 0.05f;

	public float defaultDrag;

	public CaldavoEvent pokeSound;

	public CaldavoEvent popSound;

	public ParticleSystem popParticlesGO;

	/// <summary>
	/// When false, an attached balloon is not spring-simulated; eventFixedUpdate instead bobs it
	/// around attachmentOriginPosition.y and spins it about y.
	/// </summary>
	[NonSerialized]
	public bool applyAttachmentPhysics = true;

	[NonSerialized]
	public Vector3 attachmentOriginPosition = Vector3.zero;

	[NonSerialized]
	public Transform attachedTo;

	/// <summary>
	/// Enables the velocity-based squash and stretch in the spring branch of eventFixedUpdate.
	/// </summary>
	[NonSerialized]
	public bool stretch = false;

	[NonSerialized]
	public float stringLength = defaultStringLength;

	[NonSerialized]
	public float stringForce = defaultStringForce;

	/// <summary>
	/// Smoothed y scale; x and z get sqrt(1/y), so x*y*z stays 1 and the balloon keeps its volume.
	/// </summary>
	private float currentStretchY = 1f;

	/// <summary>
	/// Makes initStartPosition place the balloon once, although both eventStart and OnDisable call
	/// it.
	/// </summary>
	private bool startPositionInited = false;

	/// <summary>
	/// The spring integrator's own velocity, written into the Rigidbody each step; pokes add to it.
	/// </summary>
	private Vector3 velocity;

	private LineRenderer lineRenderer;

	private Collider collider;

	/// <summary>
	/// Offset from the attachment saved in OnDisable; while it is zero, OnEnable skips restoring
	/// the position.
	/// </summary>
	private Vector3 goneInvisibleVector;

	private Vector3 goneInvisibleAngularVelocity;

	private int clicks = 0;

	private Coroutine animateClickSquashStretchCoroutine = null;

	/// <summary>
	/// Random per-balloon phases so the bobbing and spinning of several balloons are out of step.
	/// </summary>
	private Vector3 nonPhysicsWobbleOffset;

	public new Rigidbody rigidbody { get; private set; }

	public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

	public event Balloon.OnDetachedHandler OnDetached;

	public override void Initialize()
	{
		base.Initialize();
		// Starting a non-preview balloon as if invisible disables it when attached, until Unity
		// reports it visible.
		if (!isPreview)
		{
			OnBecameInvisible();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		resetStringLength();
		// The first child must carry the LineRenderer; the collider on it starts disabled.
		lineRenderer = base.transform.GetChild(0).GetComponent<LineRenderer>();
		collider = base.transform.GetChild(0).GetComponent<Collider>();
		if (collider != null)
		{
			collider.enabled = false;
		}
	}

	protected override void Reset()
	{
		base.Reset();
		// On depletion the balloon leaves the inventory but is not destroyed; onDepleted detaches
		// it instead.
		removeFromInventoryWhenDepleted = true;
		destroyWhenDepleted = false;
	}

	public void resetStringLength()
	{
		// Gives each balloon a string between 0.15 and 0.20.
		stringLength = defaultStringLength + UnityEngine.Random.Range(0f, 0.05f);
	}

	public override void eventStart()
	{
		base.eventStart();
		// Only physics-driven attached balloons are placed; the others keep their position.
		if (attachedTo != null && applyAttachmentPhysics)
		{
			initStartPosition();
		}
		lineRenderer.startWidth = 0.02f;
		lineRenderer.endWidth = 0.02f;
		nonPhysicsWobbleOffset = new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
	}

	private void initStartPosition()
	{
		if (startPositionInited)
		{
			return;
		}
		Vector3 position = attachedTo.position;
		// Each jitter is the difference of two values in [0, 0.125], so it lies in [-0.125, 0.125]
		// and clusters near zero.
		position.x += UnityEngine.Random.value / 8f - UnityEngine.Random.value / 8f;
		position.z += UnityEngine.Random.value / 8f - UnityEngine.Random.value / 8f;
		// Starting exactly stringLength above the attachment puts the spring at rest length, so
		// the first step exerts almost no pull.
		position.y += stringLength;
		base.transform.position = position;
		startPositionInited = true;
	}

	public override void onDepleted(Person person)
	{
		base.onDepleted(person);
		detach();
	}

	protected override void onKill()
	{
		base.onKill();
		if (popParticlesGO != null)
		{
			// The particles are a separate object because the balloon itself is being killed; they
			// are destroyed after 5 seconds.
			ParticleSystem particleSystem = UnityEngine.Object.Instantiate(popParticlesGO);
			particleSystem.transform.position = base.transform.position;
			popSound.playFlat(particleSystem.transform);
			CustomColorsAbstract customColors = GetComponent<CustomColorsAbstract>();
			if (customColors != null)
			{
				foreach (ParticleSystem childParticleSystem in particleSystem.GetComponentsInChildren<ParticleSystem>())
				{
					ParticleSystem.MainModule main = childParticleSystem.main;
					// Every child particle system is tinted with the balloon's first custom color.
					main.startColor = customColors.getColors()[0];
				}
			}
			UnityEngine.Object.Destroy(particleSystem.gameObject, 5f);
		}
	}

	public void eventFixedUpdate()
	{
		// A free balloon is killed once it rises above y = 30, the value of defaultStringForce.
		if (attachedTo == null && base.transform.position.y > defaultStringForce)
		{
			Kill();
			return;
		}
		if (attachedTo != null && !applyAttachmentPhysics)
		{
			Vector3 position = base.transform.position;
			// Bob amplitude is 0.01 with a 2-second period (sin of pi times seconds), shifted by
			// the random phase.
			position.y = attachmentOriginPosition.y + Mathf.Sin((Time.fixedTime + nonPhysicsWobbleOffset.y) * (float)Math.PI) * 0.01f;
			base.transform.position = position;
			base.transform.rotation = Quaternion.Euler(0f, Mathf.Cos(nonPhysicsWobbleOffset.x + Time.fixedTime * nonPhysicsWobbleOffset.z * 0.1f) * 360f, 0f);
		}
		if (attachedTo != null)
		{
			// The string's lower end is the attachment, or a point hanging stringLength below a
			// free balloon.
			lineRenderer.SetPosition(0, attachedTo.position);
		}
		else
		{
			lineRenderer.SetPosition(0, base.transform.position + stringLength * Vector3.down);
		}
		lineRenderer.SetPosition(1, base.transform.position);
		if (attachedTo == null)
		{
			if (GetComponent<ConstantForce>() == null)
			{
				// A free balloon without lift gets it here: detach adds the ConstantForce and
				// schedules Kill.
				detach();
			}
		}
		else
		{
			if (!applyAttachmentPhysics)
			{
				return;
			}
			// The same random nudge goes to x and z, and the y nudge is six times larger on top of
			// a steady 0.05 upward drift per step.
			float nudge = UnityEngine.Random.Range(-0.008f, 0.008f);
			velocity.x += nudge;
			velocity.z += nudge;
			velocity.y += 0.05f + nudge * 6f;
			Vector3 toAttachment = attachedTo.position - base.transform.position;
			// The pull is proportional to distance minus stringLength and pushes away when the
			// balloon is closer than that. Example: distance 0.25, length 0.15, force 30,
			// deltaTime 0.02 gives 0.06 toward the attachment.
			Vector3 stringPull = toAttachment.normalized * ((toAttachment.magnitude - stringLength) * stringForce * Time.deltaTime);
			// The vertical component is recomputed with stiffness 10 instead of stringForce; in
			// the example above its factor drops from 0.18 to 0.06 (0.1 × 10 × 0.02) times the
			// direction's y.
			stringPull.y = (toAttachment.normalized * ((toAttachment.magnitude - stringLength) * 10f * Time.deltaTime)).y;
			velocity += stringPull;
			// Damping by 4% per step keeps the oscillation decaying.
			velocity *= 0.96f;
			float targetStretchY = 1f;
			if (stretch && attachedTo != null)
			{
				float heightAboveAttachment = base.transform.position.y - attachedTo.position.y;
				if (velocity.magnitude > 0.2f)
				{
					if (heightAboveAttachment > stringLength && velocity.y < 0f)
					{
						// Falling while above rest height stretches the balloon up to 2. Example:
						// |stringPull.y| 0.1 gives 1.275.
						targetStretchY = Mathf.Min(2f, 1f + Mathf.Abs(stringPull.y) * 2.75f);
					}
					else if (heightAboveAttachment < stringLength && velocity.y > 0f)
					{
						// Rising while below rest height squashes it, to no less than 0.8.
						targetStretchY = Mathf.Max(0.8f, 1f - (stringLength - heightAboveAttachment) * 0.6f);
					}
				}
			}
			currentStretchY = Mathf.Lerp(currentStretchY, targetStretchY, Time.deltaTime * 2f);
			Vector3 localScale = base.transform.localScale;
			localScale.x = (localScale.z = Mathf.Sqrt(1f / currentStretchY));
			localScale.y = currentStretchY;
			base.transform.localScale = localScale;
			// The Rigidbody is set only by createDefaultRigidbody, which must have run before an
			// attached physics balloon ticks.
			rigidbody.velocity = velocity;
		}
	}

	private void OnMouseDown()
	{
		// Clicking a free balloon pops it. In multiplayer the pop is sent as a command, and
		// nothing happens when dontSerialize is set.
		if (attachedTo == null)
		{
			if (!CommandController.Instance.isInMultiplayerMode())
			{
				pop();
			}
			else if (!dontSerialize)
			{
				CommandController.Instance.addCommand(new BalloonPopCommand(this));
			}
			return;
		}
		// Pushes horizontally away from the camera at speed 2.
		Vector3 awayFromCamera = base.transform.position - Camera.main.transform.position;
		awayFromCamera.y = 0f;
		velocity += awayFromCamera.normalized * 2f;
		clicks++;
		pokeSound.playFlat(base.transform);
		// A running squash animation is stopped so the new one starts from its own squash.
		if (animateClickSquashStretchCoroutine != null)
		{
			StopCoroutine(animateClickSquashStretchCoroutine);
			animateClickSquashStretchCoroutine = null;
		}
		animateClickSquashStretchCoroutine = StartCoroutine(animateClickSquashStretch());
		// The third and later pokes knock the balloon away, again through a command in
		// multiplayer.
		if (clicks >= 3 && attachedTo != null)
		{
			if (!CommandController.Instance.isInMultiplayerMode())
			{
				knockAway();
			}
			else if (!dontSerialize)
			{
				CommandController.Instance.addCommand(new BalloonKnockAwayCommand(this));
			}
		}
	}

	public void pop()
	{
		EventManager.Instance.RaiseOnBalloonPopped(this);
		Kill();
	}

	public void knockAway()
	{
		if (!(attachedTo == null))
		{
			// The carrier may lack a Person; the knocked-away event is still raised, with null.
			Person componentInParent = attachedTo.GetComponentInParent<Person>();
			if (componentInParent != null)
			{
				componentInParent.think(new Thought(I18N.GetString("Hey! My balloon..."), Thought.Emotion.SAD));
			}
			EventManager.Instance.RaiseOnBalloonKnockedAway(this, componentInParent);
			detach();
		}
	}

	private IEnumerator animateClickSquashStretch()
	{
		// Scales y from a random 0.3–0.6 back to 1 over one second with overshoot, keeping the
		// volume constant.
		float startSquash = UnityEngine.Random.Range(0.3f, 0.6f);
		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.deltaTime);
			float scaleY = Mathfx.Overshoot(startSquash, 1f, t, 0.7f);
			float x = Mathf.Sqrt(1f / scaleY);
			transform.localScale = new Vector3(x, scaleY, x);
			yield return null;
		}
	}

	private void OnBecameVisible()
	{
		base.enabled = true;
	}

	private void OnBecameInvisible()
	{
		// Only attached balloons are disabled off-screen; free ones keep updating so they can rise
		// and be killed.
		if (attachedTo != null)
		{
			base.enabled = false;
		}
	}

	private void OnEnable()
	{
		if (lineRenderer != null)
		{
			lineRenderer.enabled = true;
		}
		if (rigidbody != null)
		{
			rigidbody.isKinematic = false;
			rigidbody.detectCollisions = true;
		}
		// While enabled, the balloon lives under the park's unclassified parent rather than its
		// carrier.
		base.transform.parent = gameController.park.unclassifiedParent.transform;
		if (attachedTo != null && applyAttachmentPhysics && goneInvisibleVector != Vector3.zero)
		{
			base.transform.rotation = Quaternion.identity;
			if (rigidbody != null)
			{
				rigidbody.angularVelocity = goneInvisibleAngularVelocity;
			}
			// Restores the saved offset relative to the attachment, which may have moved while the
			// balloon was disabled.
			base.transform.position = attachedTo.position + goneInvisibleVector;
		}
		ObjectEventManager.enable(this);
	}

	private void OnDisable()
	{
		if (attachedTo != null && applyAttachmentPhysics)
		{
			// While disabled, the balloon is kinematic and parented to its attachment so it
			// travels with the carrier; its offset and spin are saved for OnEnable.
			initStartPosition();
			lineRenderer.enabled = false;
			if (rigidbody != null)
			{
				rigidbody.isKinematic = true;
				rigidbody.detectCollisions = false;
				goneInvisibleAngularVelocity = rigidbody.angularVelocity;
			}
			goneInvisibleVector = base.transform.position - attachedTo.position;
			// Reparenting is skipped when the GameObject is inactive in the hierarchy.
			if (base.gameObject.activeInHierarchy)
			{
				base.transform.parent = attachedTo.transform;
			}
		}
		if (ObjectEventManager.Exists)
		{
			ObjectEventManager.disable(this);
		}
	}

	public void detach()
	{
		// Handlers fire at most once, because the event is cleared after the first call.
		if (this.OnDetached != null)
		{
			this.OnDetached(this);
			this.OnDetached = null;
		}
		attachedTo = null;
		base.transform.parent = null;
		// Upward force 0.5 lifts the balloon, and Kill runs 10 seconds later.
		base.gameObject.AddComponent<ConstantForce>().force = new Vector3(0f, 0.5f, 0f);
		Invoke("Kill", 10f);
	}

	public void createDefaultRigidbody()
	{
		// An existing Rigidbody is reused as is. A new one gets the defaults, no gravity, and
		// rotation only about y.
		rigidbody = base.gameObject.GetComponent<Rigidbody>();
		if (!(rigidbody == null))
		{
			return;
		}
		rigidbody = base.gameObject.AddComponent<Rigidbody>();
		rigidbody.mass = defaultMass;
		rigidbody.drag = defaultDrag;
		rigidbody.angularDrag = defaultAngularDrag;
		rigidbody.useGravity = false;
		rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
	}
}
