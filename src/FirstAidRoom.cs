/*
 * An admission shop for nauseous people. Interest and value rise with nausea, and anyone above
 * 0.66 nausea shows full interest. A fan spins up while the room is open and connected and spins
 * down otherwise. It is updated through ObjectEventManager only while visible.
 */
using UnityEngine;

public class FirstAidRoom : AdmissionShop, IUpdateEvent, IEventedObject
{
	public const float DIRT_RATING_FACTOR = 1f;

	public Transform fan;

	private float fanSpeed;

	public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

	public void eventUpdate()
	{
		if (opened && getConnected().Length != 0)
		{
			// Speed rises by 2 per update up to 500 and falls by 4 per update down to 0; Rotate
			// takes degrees, scaled here by frame time.
			fanSpeed += 2f;
		}
		else
		{
			fanSpeed -= 4f;
		}
		if (fanSpeed > 500f)
		{
			fanSpeed = 500f;
		}
		if (fanSpeed < 0f)
		{
			fanSpeed = 0f;
		}
		fan.Rotate(Vector3.up, fanSpeed * Time.deltaTime);
	}

	private void OnBecameVisible()
	{
		ObjectEventManager.enable(this);
	}

	private void OnBecameInvisible()
	{
		ObjectEventManager.disable(this);
	}

	public override float gaugeInterest(Person person)
	{
		if (person.Nausea > 0.66f)
		{
			return 1f;
		}
		return base.gaugeInterest(person);
	}

	protected override float calculateInterest(Person person)
	{
		float nausea = person.Nausea;
		// Below 0.25 nausea there is no interest. Above it, interest is the nausea level reduced
		// by up to a quarter as dirtiness approaches 1.
		if (nausea < 0.25f)
		{
			return 0f;
		}
		return Mathf.Clamp01(nausea) * Mathf.Lerp(1f, 0.75f, dirtiness);
	}

	public override float calculateRealisticValueFor(Person person)
	{
		float nausea = person.Nausea;
		// Nausea 1 gives 3.125 + 1.875 = 5; nausea 0.5 gives 0.78125 + 0.9375 = 1.71875.
		float value = 3.125f * nausea * nausea + 1.875f * nausea;
		return getIndividuallyAdjustedValue(value, person);
	}

	public override float calculatePerceivedValueFor(Person person)
	{
		float nausea = person.Nausea;
		// The perceived value is never below the realistic one; the cubic reaches 52.0833 - 43.75
		// + 11.6667 = 20 at nausea 1.
		float value = Mathf.Max(calculateRealisticValueFor(person), 52.0833f * nausea * nausea * nausea - 43.75f * nausea * nausea + 11.6667f * nausea);
		return getIndividuallyAdjustedValue(value, person);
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
		// The room counts as full at six people on its block.
		return PeopleOnBlock >= 6;
	}

	public override VisualScoreInfo getVisualScore()
	{
		return new VisualScoreInfo(-0.4f);
	}
}
