/*
 * Drives one station of a ride through a fixed cycle, advanced once per tick: admit queueing
 * guests, wait for them to sit, close restraints, synchronise with linked stations, wait for the
 * state display, run, open restraints, let guests out, and return to admitting. Subclasses supply
 * the ride-specific checks and actions through the abstract methods, which the cycle calls.
 * Admission charges the entrance fee or redeems a voucher for the person at the front of the queue
 * once they stand on the entrance block. Synchronised stations are linked in both directions, and
 * a station only starts when every station reachable through those links is ready.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public abstract class StationController : SerializedRawObject
{
	public enum State
	{
		WAITING_FOR_ENTERING_GUESTS,
		WAITING_FOR_GUESTS_SITTING,
		CLOSING_RESTRAINTS,
		WAITING_FOR_READY_TO_START,
		WAITING_FOR_SYNCHRONISATION,
		SYNCHRONISATION_COMPLETE,
		WAITING_FOR_STATE_DISPLAY,
		ACTIVE,
		OPENING_RESTRAINTS,
		WAITING_FOR_LEAVING_GUESTS
	}

	/// <summary>
	/// Seconds that must pass after the last admitted guest before the ride may start early.
	/// </summary>
	private const float requiredWaitingTimeForNewGuests = 3.5f;

	public MainThreadEvent OnQueueingGuestsChanged = new MainThreadEvent();

	[SerializedReference]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	[NonSerialized]
	public List<Person> queueingPeople = new List<Person>();

	[SerializedReference]
	protected List<StationController> synchronizedStations = new List<StationController>();

	[SerializedReference]
	private Attraction attraction;

	[SerializedReference]
	private Entrance entrance;

	[SerializedReference]
	private Exit exit;

	protected StationStateDisplay stationStateDisplay;

	[Serialized]
	[DontSerializeIfValue(null)]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public StationStateDisplayState stationStateDisplayState;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	[NonSerialized]
	private float waitTimer;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float averageWaitingTime;

	public int stationIndex;

	[Serialized]
	private float timeSinceLastGuestEntered;

	/// <summary>
	/// Increases on every removal from queueingPeople, including entries dropped inside tick.
	/// </summary>
	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public uint queueRemovalModificationID { get; private set; }

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	protected State state { get; private set; }

	protected abstract bool canLetMoreGuestsIn();

	protected abstract void onStartRide();

	protected abstract void onStopRide();

	protected abstract bool shouldLetGuestsOut();

	protected abstract void letGuestIn(Guest guest);

	protected abstract bool letGuestsOut();

	protected abstract bool rideIsReadyForNewGuests();

	protected abstract bool restraintsOpened();

	protected abstract bool restraintsClosed();

	protected abstract bool needsToWaitForMoreGuests();

	public abstract bool guestsAreOut();

	protected abstract bool shouldLetGuestsIn();

	public virtual void initialize(Attraction attraction, bool isDeserialized = false, SerializationContext serializationContext = null)
	{
		this.attraction = attraction;
		// Runs the admission hook for stations that are already, or by default, in the admitting
		// state, because tick only calls it when it moves into that state.
		if (state == State.WAITING_FOR_ENTERING_GUESTS)
		{
			onBeforeLetGuestsIn();
		}
	}

	public virtual void tick()
	{
		stationStateDisplay?.tick();
		// With no attraction, or a closed one while admitting, the gate is closed at once, without
		// the guest-near-gate check that closeEntranceGate makes.
		if (!SerializedMonoBehaviour.exists(attraction) || (state == State.WAITING_FOR_ENTERING_GUESTS && attraction.state == Attraction.State.CLOSED))
		{
			if (getEntrance() != null && getEntrance().attractionGate.opened)
			{
				getEntrance().attractionGate.close();
			}
		}
		else if (state == State.WAITING_FOR_ENTERING_GUESTS && rideIsReadyForNewGuests() && !attraction.canCurrentlyNotOperate())
		{
			// Without an entrance no one can be admitted, so the station goes straight to closing
			// restraints.
			if (!SerializedMonoBehaviour.exists(getEntrance()))
			{
				changeState(State.CLOSING_RESTRAINTS);
				return;
			}
			bool canTakeMoreGuests = canLetMoreGuestsIn();
			if (canTakeMoreGuests)
			{
				if (!getEntrance().attractionGate.opened)
				{
					getEntrance().attractionGate.open();
				}
			}
			else
			{
				closeEntranceGate();
			}
			if (canTakeMoreGuests && queueingPeople.Count > 0)
			{
				Person person = queueingPeople[0];
				if (person == null)
				{
					Debug.LogWarning("Got a null entry in the queueing people list! " + attraction);
					queueingPeople.RemoveAt(0);
					queueRemovalModificationID++;
					return;
				}
				if (!(person.currentBehaviour is QueueingBehaviour queueingBehaviour) || queueingBehaviour.StationController != this)
				{
					Debug.LogWarning("Next person in queue list isn't queueing at this station! Skip. " + attraction);
					queueingPeople.RemoveAt(0);
					queueRemovalModificationID++;
					return;
				}
				// A person still walking up the queue is left alone until they reach the entrance
				// block.
				if (person.currentBlock == getEntrance())
				{
					float entranceFee = attraction.entranceFee;
					AttractionVoucher attractionVoucher = null;
					foreach (AttractionVoucher fromInventory in person.getFromInventory<AttractionVoucher>())
					{
						if (fromInventory.attraction == attraction)
						{
							attractionVoucher = fromInventory;
							break;
						}
					}
					bool admitted = false;
					// A matching voucher is checked first and replaces payment. Otherwise a price
					// satisfaction below 0.1 makes the guest leave even if they could pay, and
					// only then is money checked.
					if (attractionVoucher != null)
					{
						person.removeFromInventory(attractionVoucher, true);
						attractionVoucher.Kill();
						attraction.incrementVouchersRedeemed();
						admitted = true;
					}
					else if (person.calculatePriceStatisfaction(entranceFee, attraction.calculateValueFor(person)) < 0.1f)
					{
						person.addNotPayingThatMuchThought(attraction);
						person.instantlyChangeBehaviour<RoamingBehaviour>();
					}
					else if (person.Money >= entranceFee)
					{
						person.makePurchase(MonthlyTransactions.Transaction.RIDE_ADMISSION, entranceFee);
						attraction.addTransaction(entranceFee);
						admitted = true;
					}
					else
					{
						person.addCantAffordThought(attraction);
						person.instantlyChangeBehaviour<RoamingBehaviour>();
					}
					if (admitted)
					{
						person.entranceFeePaidWhenEnteringAttraction = entranceFee;
						letGuestIn(person as Guest);
						timeSinceLastGuestEntered = 0f;
					}
				}
			}
			waitTimer += Time.deltaTime;
			timeSinceLastGuestEntered += Time.deltaTime;
			// Leaves admitting once any minimum wait has passed and the station is full, the
			// attraction is not OPENED, or shouldStartRideEarly says so. Example: minimumWaitTime
			// 10, waitTimer 12, space left, OPENED and no early start keeps waiting.
			if ((!attraction.canHaveMinimumWaitTime || waitTimer >= attraction.minimumWaitTime) && (!canTakeMoreGuests || attraction.state != Attraction.State.OPENED || shouldStartRideEarly()))
			{
				changeState(State.WAITING_FOR_GUESTS_SITTING);
			}
		}
		else if (state == State.WAITING_FOR_GUESTS_SITTING)
		{
			closeEntranceGate();
			if (attraction.allGuestsSitting(this))
			{
				// The restraint break is triggered as closing begins; while it reports broken, the
				// CLOSING_RESTRAINTS branch does not advance.
				attraction.triggerIsBroken(Attraction.BreakReason.RESTRAINTS_STUCK_OPEN);
				changeState(State.CLOSING_RESTRAINTS);
			}
		}
		else if (state == State.CLOSING_RESTRAINTS && !attraction.isBroken(Attraction.BreakReason.RESTRAINTS_STUCK_OPEN) && restraintsClosed())
		{
			changeState(State.WAITING_FOR_READY_TO_START);
		}
		else if (state == State.WAITING_FOR_READY_TO_START)
		{
			if (isReadyToStart())
			{
				changeState(State.WAITING_FOR_SYNCHRONISATION);
			}
		}
		else if (state == State.WAITING_FOR_SYNCHRONISATION)
		{
			if (isWholeChainSynchronised())
			{
				changeState(State.SYNCHRONISATION_COMPLETE);
			}
		}
		else if (state == State.SYNCHRONISATION_COMPLETE)
		{
			changeState(State.WAITING_FOR_STATE_DISPLAY);
		}
		else if (state == State.WAITING_FOR_STATE_DISPLAY)
		{
			if (stationStateDisplay == null || stationStateDisplay.isReady())
			{
				onStartRide();
				changeState(State.ACTIVE);
			}
		}
		else if (state == State.ACTIVE)
		{
			if (shouldLetGuestsOut())
			{
				onStopRide();
				// Mirrors the closing case: while the restraints-stuck-closed break holds, the
				// OPENING_RESTRAINTS branch is skipped.
				attraction.triggerIsBroken(Attraction.BreakReason.RESTRAINTS_STUCK_CLOSED);
				changeState(State.OPENING_RESTRAINTS);
			}
		}
		else if (state == State.OPENING_RESTRAINTS && !attraction.isBroken(Attraction.BreakReason.RESTRAINTS_STUCK_CLOSED))
		{
			bool allGuestsLetOut = true;
			// With no exit, allGuestsLetOut stays true, so the station moves on as soon as the
			// restraints are open.
			if (restraintsOpened())
			{
				if (getExit() != null)
				{
					IList<Guest> guestsOnRide = attraction.getGuestsOnRide();
					// Drops from the ride list any guest not walking to a seat, riding or walking
					// to the exit, before letOut runs; iterating backwards keeps removal safe.
					for (int guestIndex = guestsOnRide.Count - 1; guestIndex >= 0; guestIndex--)
					{
						Guest guest = guestsOnRide[guestIndex];
						if (!(guest.currentBehaviour is WalkToSeatBehaviour) && !(guest.currentBehaviour is OnAttractionBehaviour) && !(guest.currentBehaviour is WalkToAttractionExitBehaviour))
						{
							attraction.removeGuestOnRide(guest);
						}
					}
					allGuestsLetOut = letGuestsOut();
					if (attraction.state == Attraction.State.OPENED && !guestsAreOut())
					{
						getExit().attractionGate.openWhileGuestsAreLeaving(this);
					}
				}
				if (allGuestsLetOut)
				{
					changeState(State.WAITING_FOR_LEAVING_GUESTS);
				}
			}
		}
		else if (state == State.WAITING_FOR_LEAVING_GUESTS)
		{
			if (shouldLetGuestsIn())
			{
				// Clears both timers before admitting again, so wait times are measured per cycle.
				reset();
				onBeforeLetGuestsIn();
				changeState(State.WAITING_FOR_ENTERING_GUESTS);
			}
			else if (attraction.state == Attraction.State.OPENED && getExit() != null && !getExit().attractionGate.opened && !guestsAreOut())
			{
				getExit().attractionGate.openWhileGuestsAreLeaving(this);
			}
		}
	}

	protected virtual void onBeforeLetGuestsIn()
	{
	}

	private void closeEntranceGate()
	{
		if (!(getEntrance() == null) && getEntrance().attractionGate.opened)
		{
			bool guestNearGate = false;
			foreach (Guest guest in attraction.getGuestsOnRide())
			{
				// Keeps the gate open while a visible guest walking to a seat stands within 0.2 of
				// a point half a unit along the path from the entrance centre.
				if (guest.currentBehaviour is WalkToSeatBehaviour && guest.isVisible && guest.currentBlock == entrance && Vector3.Distance(guest.interpolatedPosition, getEntrance().centerPosition + getEntrance().getPathDirection() * 0.5f) < 0.2f)
				{
					guestNearGate = true;
					break;
				}
			}
			if (!guestNearGate)
			{
				getEntrance().attractionGate.close();
			}
		}
	}

	public virtual void reset()
	{
		waitTimer = 0f;
		timeSinceLastGuestEntered = 0f;
	}

	/// <summary>
	/// Requires 3.5 seconds since the last admission; after that, a reached maximum wait, testing
	/// mode or no need for more guests starts the ride.
	/// </summary>
	private bool shouldStartRideEarly()
	{
		if (timeSinceLastGuestEntered < requiredWaitingTimeForNewGuests)
		{
			return false;
		}
		if (attraction.canHaveMaximumWaitTime && waitTimer >= attraction.maximumWaitTime)
		{
			return true;
		}
		if (attraction.state == Attraction.State.TESTING || !needsToWaitForMoreGuests())
		{
			return true;
		}
		return false;
	}

	protected virtual bool isReadyToStart()
	{
		return true;
	}

	protected bool isWholeChainSynchronised()
	{
		// Starts the walk with an empty visited list.
		return areDependenciesSynchronised(new List<StationController>());
	}

	/// <summary>
	/// Depth-first walk over the links; stationControllers records visited stations, so the two-way
	/// links do not recurse forever. The loop stops at the first station that is not ready.
	/// </summary>
	protected bool areDependenciesSynchronised(List<StationController> stationControllers)
	{
		stationControllers.Add(this);
		bool allSynchronised = isReadyToContinueWithSynchronisation();
		for (int i = 0; i < synchronizedStations.Count && allSynchronised; i++)
		{
			if (!stationControllers.Contains(synchronizedStations[i]))
			{
				allSynchronised = allSynchronised && synchronizedStations[i].areDependenciesSynchronised(stationControllers);
			}
		}
		return allSynchronised;
	}

	protected virtual bool isReadyToContinueWithSynchronisation()
	{
		// SYNCHRONISATION_COMPLETE also counts, so a partner that advanced earlier in the same
		// pass still reports ready to the stations checking after it.
		return state == State.WAITING_FOR_SYNCHRONISATION || state == State.SYNCHRONISATION_COMPLETE;
	}

	public void changeState(State state)
	{
		this.state = state;
	}

	public State getState()
	{
		return state;
	}

	public void addQueueingGuest(Person person)
	{
		if (!queueingPeople.Contains(person))
		{
			queueingPeople.Add(person);
			OnQueueingGuestsChanged.raise();
		}
	}

	public void removeQueueingGuest(Person person)
	{
		if (queueingPeople.Remove(person))
		{
			queueRemovalModificationID++;
			OnQueueingGuestsChanged.raise();
		}
	}

	public int getQueueingGuestsCount()
	{
		return queueingPeople.Count;
	}

	public int getPositionInQueue(Person person)
	{
		return queueingPeople.IndexOf(person);
	}

	public void addSynchronizedStation(StationController stationController)
	{
		// Calls itself on the partner to make the link two-way; the Contains check ends the
		// recursion when the partner calls back. The attraction is notified once from each side.
		if (!(stationController == this) && !(stationController == null) && !synchronizedStations.Contains(stationController))
		{
			synchronizedStations.Add(stationController);
			stationController.addSynchronizedStation(this);
			attraction.onSynchronizedStationAdded(this, stationController);
		}
	}

	public void removeSynchronizedStation(StationController stationController)
	{
		if (!(stationController == null) && synchronizedStations.Remove(stationController))
		{
			stationController.removeSynchronizedStation(this);
			attraction.onSynchronizedStationRemoved(this, stationController);
		}
	}

	public void removeAllSynchronizedStations()
	{
		// Backwards because each partner's removeSynchronizedStation calls back into this station
		// and removes the entry from this list.
		for (int i = synchronizedStations.Count - 1; i >= 0; i--)
		{
			synchronizedStations[i].removeSynchronizedStation(this);
		}
	}

	public ReadOnlyCollection<StationController> getSynchronizedStations()
	{
		return synchronizedStations.AsReadOnly();
	}

	public int getSynchronizedStationsCount()
	{
		return synchronizedStations.Count;
	}

	public void onAttractionClosed()
	{
	}

	public Attraction getAttraction()
	{
		return attraction;
	}

	public bool hasEntranceOrExit()
	{
		if (!(entrance != null))
		{
			return exit != null;
		}
		return true;
	}

	public Entrance getEntrance()
	{
		return entrance;
	}

	public Exit getExit()
	{
		return exit;
	}

	public void setEntrance(Entrance entrance)
	{
		this.entrance = entrance;
	}

	public void setExit(Exit exit)
	{
		this.exit = exit;
	}

	public override bool canBeReferenced()
	{
		return true;
	}

	public void addWaitingTime(int waitingTime)
	{
		// Exponential moving average with weight 0.1: an average of 10 plus a sample of 20 gives
		// 11.
		averageWaitingTime = averageWaitingTime * 0.9f + (float)waitingTime * 0.1f;
	}

	public int getAverageWaitingTime()
	{
		return Mathf.RoundToInt(averageWaitingTime);
	}

	public string getName()
	{
		// stationIndex is zero-based; the shown name counts from 1.
		return I18N.GetString("Station #{0}", stationIndex + 1);
	}

	public virtual Vector3 getPosition()
	{
		return attraction.transform.position;
	}

	public virtual void cleanup()
	{
	}

	public virtual string getDebugInfo()
	{
		return $"StationController #{stationIndex}\nState: {state}\nPosition: {getPosition()}\nEntrance: {getEntrance()}\nExit: {getExit()}";
	}
}
