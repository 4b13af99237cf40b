/*
 * Schedules and runs random park events. start registers a set of events, calls init on each and
 * schedules the first roll. tick lets each event tick and ends any that may stop; once park time
 * passes nextEventTime, triggerNewEvent picks one eligible event by weight and reschedules.
 * trigger raises activeEventCount, end lowers it, and the count stretches the wait between rolls.
 * Events ask isSupplyEventActive and isParkEventActive so they do not run alongside a related
 * event.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class RandomEventManager : SerializedRawObject
{
	[Serialized]
	public FoodPoisoningEvent foodPoisoningEvent = new FoodPoisoningEvent();

	[Serialized]
	public SupplyShortageEvent supplyShortageEvent = new SupplyShortageEvent();

	[Serialized]
	public SupplySurplusEvent supplySurplusEvent = new SupplySurplusEvent();

	[Serialized]
	public ParkDeclineEvent parkDeclineEvent = new ParkDeclineEvent();

	[Serialized]
	public ParkBoostEvent parkBoostEvent = new ParkBoostEvent();

	[Serialized]
	public BusDropoffIntensityEvent busDropoffIntensityEvent = new BusDropoffIntensityEvent();

	[Serialized]
	public BusDropoffAttractionEvent busDropoffAttractionEvent = new BusDropoffAttractionEvent();

	[Serialized]
	public AttractionBoostEvent attractionBoostEvent = new AttractionBoostEvent();

	[Serialized]
	public RidePartShortageEvent ridePartShortageEvent = new RidePartShortageEvent();

	[Serialized]
	public VandalismWaveEvent vandalismWaveEvent = new VandalismWaveEvent();

	[Serialized]
	public SicknessSpreadEvent sicknessSpreadEvent = new SicknessSpreadEvent();

	private List<IRandomEvent> randomEvents = new List<IRandomEvent>();

	[Serialized]
	private int activeEventCount;

	[Serialized]
	private int nextEventTime;

	private ReadOnlyCollection<IRandomEvent> randomEventsReadOnly;

	public void start()
	{
		// AsReadOnly wraps the live list, so this view, made before the adds, still shows them.
		randomEventsReadOnly = randomEvents.AsReadOnly();
		randomEvents.Add(supplyShortageEvent);
		randomEvents.Add(supplySurplusEvent);
		randomEvents.Add(parkDeclineEvent);
		randomEvents.Add(parkBoostEvent);
		randomEvents.Add(busDropoffIntensityEvent);
		randomEvents.Add(busDropoffAttractionEvent);
		randomEvents.Add(attractionBoostEvent);
		randomEvents.Add(ridePartShortageEvent);
		randomEvents.Add(vandalismWaveEvent);
		foreach (IRandomEvent randomEvent in randomEvents)
		{
			randomEvent.init();
		}
		// Zero means nothing is scheduled yet; a loaded save keeps its stored time.
		if (nextEventTime == 0)
		{
			nextEventTime = getNextEventTime();
		}
	}

	private int getNextEventTime()
	{
		int delay = RandomGenerator.Instance().Range(150, 1200);
		// Busier parks wait longer: a roll of 400 with three active events waits 1200 units.
		delay *= Mathf.Max(activeEventCount, 1);
		return ParkInfo.ParkTime + delay;
	}

	public void stop()
	{
		foreach (IRandomEvent randomEvent in randomEvents)
		{
			randomEvent.stop();
		}
	}

	public void tick()
	{
		for (int i = 0; i < randomEvents.Count; i++)
		{
			IRandomEvent randomEvent = randomEvents[i];
			randomEvent.tick();
			if (randomEvent.mayStop())
			{
				end(randomEvent);
			}
		}
		if (ParkInfo.ParkTime > nextEventTime)
		{
			triggerNewEvent();
		}
	}

	public void triggerNewEvent()
	{
		if (GameController.Instance.isInScenarioEditor)
		{
			// Returning before the reschedule below leaves nextEventTime in the past, so the
			// editor reaches this check on every tick.
			return;
		}
		float chanceTotal = 0f;
		foreach (IRandomEvent randomEvent in randomEvents)
		{
			if (randomEvent.canTrigger())
			{
				chanceTotal += randomEvent.triggerChance();
			}
		}
		// Cumulative weights pick the event. With weights 1.5, 0.75 and 1.25 and a roll of 2, the
		// running sum first exceeds the roll at 2.25, so the second event is chosen. If nothing is
		// eligible, no event triggers, but the next roll is still scheduled.
		float roll = RandomGenerator.Instance().Range(0f, chanceTotal);
		chanceTotal = 0f;
		foreach (IRandomEvent randomEvent in randomEvents)
		{
			if (randomEvent.canTrigger())
			{
				chanceTotal += randomEvent.triggerChance();
				if (chanceTotal > roll)
				{
					trigger(randomEvent);
					break;
				}
			}
		}
		nextEventTime = getNextEventTime();
	}

	public void trigger(IRandomEvent randomEvent)
	{
		// notifyStart reads values that trigger sets, so this order matters.
		randomEvent.trigger();
		randomEvent.notifyStart();
		activeEventCount++;
	}

	public void end(IRandomEvent randomEvent)
	{
		randomEvent.end();
		activeEventCount--;
	}

	public bool isSupplyEventActive()
	{
		if (!supplyShortageEvent.isActive)
		{
			return supplySurplusEvent.isActive;
		}
		return true;
	}

	public bool isParkEventActive()
	{
		if (!parkBoostEvent.isActive)
		{
			return parkDeclineEvent.isActive;
		}
		return true;
	}

	public ReadOnlyCollection<IRandomEvent> getRandomEvents()
	{
		return randomEventsReadOnly;
	}
}
