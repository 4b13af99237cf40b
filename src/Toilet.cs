/*
 * Admission shop for guests' toilet needs. Each use raises dirtiness by the amount used divided by
 * 100. After any change in dirtiness, the next eventUpdate creates or toggles a dirty-fog particle
 * effect. eventUpdate also spins the fan up while the toilet is open and connected, and down
 * otherwise. The object registers with ObjectEventManager on becoming visible and unregisters on
 * becoming invisible. Interest and value rise with the larger of a guest's toilet urgency and
 * nausea.
 */
using UnityEngine;

public class Toilet : AdmissionShop, IUpdateEvent, IEventedObject
{
	public const float DIRT_RATING_FACTOR = 5f;
	public const float EMPTIED_BLADDERS_UNTIL_SOILED = 100f;

	public Transform fan;
	public GameObject dirtyFogGO;

	private float fanSpeed;
	private ParticleSystem[] dirtyFogParticles;
	private bool requiresDirtyFogUpdate;

	public override bool canBeCleaned => true;

	public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

	public override void Initialize()
	{
		base.Initialize();
		requiresDirtyFogUpdate = true;
	}

	public void eventUpdate()
	{
		if (requiresDirtyFogUpdate)
		{
			requiresDirtyFogUpdate = false;
			checkEnableDirtyFog();
		}

		// The speed gains 2 per update while open with a connection and loses 4 otherwise, clamped
		// to 0 to 500 degrees per second, so from rest it needs 250 updates to reach full speed.
		if (opened && getConnected().Length > 0)
			fanSpeed += 2f;
		else
			fanSpeed -= 4f;

		if (fanSpeed > 500f) fanSpeed = 500f;
		if (fanSpeed < 0f) fanSpeed = 0f;

		fan.Rotate(Vector3.up, fanSpeed * Time.deltaTime);
	}

	void OnBecameVisible()
	{
		ObjectEventManager.enable(this);
	}

	void OnBecameInvisible()
	{
		if (ObjectEventManager.Exists)
			ObjectEventManager.disable(this);
	}

	public void soil(float toiletUsageAmount)
	{
		dirtiness += toiletUsageAmount / EMPTIED_BLADDERS_UNTIL_SOILED;

		requiresDirtyFogUpdate = true;
	}

	public override void clean(float cleanAmount)
	{
		base.clean(cleanAmount);
		requiresDirtyFogUpdate = true;

		if(isClean())
			EventManager.Instance.RaiseOnToiletCleaned(this);
	}

	private void checkEnableDirtyFog()
	{
		// The fog object is created once, on the first need for cleaning; after that, only its
		// emission is switched on or off.
		if (requiresCleaning() && dirtyFogParticles == null)
		{
			GameObject fogGO = Instantiate(dirtyFogGO, transform);
			fogGO.transform.localPosition = Vector3.zero;
			fogGO.transform.localRotation = Quaternion.identity;

			dirtyFogParticles = fogGO.GetComponentsInChildren<ParticleSystem>();
		}

		if (dirtyFogParticles == null)
			return;

		foreach (var dirtyFogParticleEffect in dirtyFogParticles)
		{
			var emission = dirtyFogParticleEffect.emission;
			emission.enabled = requiresCleaning();
		}
	}

	public override float gaugeInterest(Person person)
	{
		// Urgency above 0.75 bypasses the usual gauge and returns full interest.
		if (person.ToiletUrgency > 0.75f)
			return 1f;

		return base.gaugeInterest(person);
	}

	protected override float calculateInterest(Person person)
	{
		float toiletUrgency = Mathf.Max(person.ToiletUrgency, person.Nausea);

		if (toiletUrgency < 0.25f)
			return 0f;

		// Below 0.25 urgency there is no interest. Above it, dirtiness scales interest from 100%
		// down to 75%; for example, urgency 0.8 at dirtiness 1 gives 0.6.
		return Mathf.Clamp01(toiletUrgency) * Mathf.Lerp(1f, 0.75f, dirtiness);
	}

	public override float calculateRealisticValueFor(Person person)
	{
		float toiletUrgency = Mathf.Max(person.ToiletUrgency, person.Nausea);

		// The quadratic gives 0 at urgency 0, 1.72 at 0.5 and 5 at 1.
		float realistic = 3.125f * toiletUrgency * toiletUrgency + 1.875f * toiletUrgency;

		return getIndividuallyAdjustedValue(realistic, person);
	}

	public override float calculatePerceivedValueFor(Person person)
	{
		float toiletUrgency = Mathf.Max(person.ToiletUrgency, person.Nausea);

		// The larger of the realistic value and a cubic wins. At urgency 0.15 the cubic gives 0.94
		// against 0.35, at 0.5 the realistic 1.72 beats 1.41, and at 1 the cubic gives 20 against
		// 5.
		float worthFit = Mathf.Max(calculateRealisticValueFor(person),
			52.0833f * toiletUrgency * toiletUrgency * toiletUrgency -
			43.75f * toiletUrgency * toiletUrgency + 11.6667f * toiletUrgency);

		return getIndividuallyAdjustedValue(worthFit, person);
	}

	public override float getMinWalkRange()
	{
		return 0.4f;
	}

	public override float getMaxWalkRange()
	{
		return 0.6f;
	}

	public bool isFull()
	{
		// Counts as full at ten or more people on its block.
		return PeopleOnBlock >= 10;
	}

	public override VisualScoreInfo getVisualScore()
	{
		return new VisualScoreInfo(-0.4f);
	}
}
