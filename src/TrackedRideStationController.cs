/*
 * Runs the station side of a tracked ride's cycle. The StationController base calls the overridden
 * hooks here, and each one answers either for the one train parked in the station or, when the
 * ride is a race, for every train on the track at once. A train reports its arrival through
 * onTrainEnteredStation, which stores it and switches the state to ACTIVE. onStartRide sends that
 * train, or all race trains, out and clears the stored train again. The end segment places the
 * station's world position and its state display, which is rebuilt whenever that segment changes.
 * initialize has to run first, because it sets the trackedRide reference that almost every method
 * reads.
 */
using System;
using UnityEngine;

/// <summary>
/// This class is responsible for the station of a TrackedRide
/// A TrackedRide can have 0..n (or 1 for races) trains that get serviced by the station
/// </summary>
public class TrackedRideStationController : StationController
{
	[SerializedReference]
	private Station stationStartSegment;

	/// <summary>
	/// Its index drives the block-section check and the station position, and assigning it through
	/// setStationEndSegment rebuilds the state display.
	/// </summary>
	[SerializedReference]
	private Station stationEndSegment;

	/// <summary>
	/// Left out of blueprints. It is null from onStartRide until the next onTrainEnteredStation,
	/// and the non-race checks treat null as an empty station.
	/// </summary>
	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Train trainInStation;
	private TrackedRide trackedRide;

	//-------------------------------------------------------------
	// Initialization
	//-------------------------------------------------------------

	public override void initialize(Attraction attraction, bool isDeserialized = false, SerializationContext serializationContext = null)
	{
		// The cast throws if the attraction is not a TrackedRide. It must come before
		// updateStationStateDisplay, which reads trackedRide.meshGenerator.
		trackedRide = (TrackedRide) attraction;
		updateStationStateDisplay();

		base.initialize(attraction, isDeserialized, serializationContext);
	}

	//-------------------------------------------------------------
	// Ride cycle
	//-------------------------------------------------------------

	protected override bool canLetMoreGuestsIn()
	{
		// if no trains or all trains full(=no free seat)
		if (!trackedRide.canLetMoreGuestsIn())
		{
			return false;
		}
		// A race loads all trains at once, so any train with a free seat keeps the queue open;
		// otherwise only the parked train counts.
		if (trackedRide.isRace)
		{
			// at least one train needs to have a free seat
			foreach (Train train in trackedRide.Track.trains)
			{
				if (train.hasFreeSeat())
				{
					return true;
				}
			}
			return false;
		}
		else
		{
			return trainInStation.hasFreeSeat();
		}
	}

	protected override void onStartRide()
	{
		// All race trains start together, and finishedRacers goes back to 0 so the finish count
		// starts over for this run.
		if (trackedRide.isRace)
		{
			foreach (Train train in trackedRide.Track.trains)
			{
				train.leaveStation(this);
			}
			trackedRide.finishedRacers = 0;
		}
		else if (SerializedMonoBehaviour.exists(trainInStation))
		{
			trainInStation.leaveStation(this);
		}
		trackedRide.onStartRide();
		// Cleared in both modes. Until a train enters again, isReadyToStart returns false and
		// needsToWaitForMoreGuests returns true for non-race rides.
		trainInStation = null;
	}

	public override void tick()
	{
		base.tick();
		trackedRide.checkTrainsStuck();
	}

	public override void reset()
	{
		base.reset();
		// After the base reset, the station is forced back to waiting for guests to enter.
		changeState(State.WAITING_FOR_ENTERING_GUESTS);
	}

	protected override void onStopRide()
	{
		// nothing to do
	}

	protected override bool shouldLetGuestsOut()
	{
		// all guests walked out?
		return SerializedMonoBehaviour.exists(trainInStation) && trainInStation.isReadyForLettingGuestsInAndOut();
	}

	/// <summary>
	/// Picks a train, then a car by weighted random choice, then scans car by car from that car for
	/// a free seat and sends the guest walking to it.
	/// </summary>
	protected override void letGuestIn(Guest guest)
	{
		Train train = trainInStation;

		if (trackedRide.isRace)
		{
			// Scanning starts at a random train and wraps around, so guests spread over the race
			// trains. For example, with 3 trains and a start of 2, the order is 2, 0, 1. If no
			// train has a free seat, the parked train is kept.
			int randomTrainIndex = RandomGenerator.Instance().Range(0, trackedRide.Track.trains.Count);
			for (int i = 0; i < trackedRide.Track.trains.Count; i++)
			{
				Train t = trackedRide.Track.trains[(i + randomTrainIndex) % trackedRide.Track.trains.Count];
				if (t.hasFreeSeat())
				{
					train = t;
					break;
				}
			}
		}

		// one bug fix pass to make sure no rabbit hole info is stale
		train.setPositionsOnLetGuestsInOrOut();
		train.readSeatPositions();

		// calculate seat position probabilities

		int totalSeatingProbabilityValue = 0;
		// One selection weight per car. The ride supplies each weight from the car's index and the
		// car count.
		int carProbabilityValueCount = train.cars.Count; // make enumeration of all values

		for (int i = 0; i < carProbabilityValueCount; i++)
		{
			totalSeatingProbabilityValue += trackedRide.carSeatSelectionProbabilityValue(i, carProbabilityValueCount);
		}

		// Roulette choice: the first car whose running weight sum reaches the random value wins.
		// With weights 1, 3, 1 (total 5) and a random value of 2.5, the sums are 1 and then 4, so
		// car 1 is chosen.
		float randomValue = RandomGenerator.Instance().Range(0f, (float)totalSeatingProbabilityValue);

		int seatCarIndex = 0;
		float sum = 0;
		for (int i = 0; i < carProbabilityValueCount; i++)
		{
			sum += trackedRide.carSeatSelectionProbabilityValue(i, carProbabilityValueCount);

			if (sum >= randomValue)
			{
				seatCarIndex = i;
				break;
			}
		}

		// The scan moves toward index 0 when the chosen car is in the front half (index below
		// count/2), and toward higher indices otherwise.
		int iterationModCounter = 1;
		if (seatCarIndex < carProbabilityValueCount / 2)
		{
			iterationModCounter = -1;
		}

		int counter = 0;

		for (int i = 0; i < carProbabilityValueCount; i++)
		{
			// Adding the car count keeps the modulo operand non-negative while counter is
			// negative. With 4 cars and seatCarIndex 1 the scan visits cars 1, 0, 3, 2.
			int n = (carProbabilityValueCount + seatCarIndex + counter) % carProbabilityValueCount;
			Seat freeSeat = train.cars[n].getFreeSeat();
			if (freeSeat != null)
			{
				// The guest gets the seat and this station before switching behaviour, and the
				// method stops at the first free seat.
				WalkToSeatBehaviour walkToSeatBehaviour = guest.getBehaviour<WalkToSeatBehaviour>();
				walkToSeatBehaviour.Seat = freeSeat;
				walkToSeatBehaviour.StationController = this;
				guest.changeBehaviour(walkToSeatBehaviour);
				return;
			}
			counter += iterationModCounter;
		}

		// Reached only when no car had a free seat. The guest's behaviour is then left unchanged.
		Debug.LogError("No free seat found although there should be some available!");
	}

	protected override bool isReadyToStart()
	{
		if (!SerializedMonoBehaviour.exists(trainInStation))
		{
			return false;
		}

		// In block-sectioned mode the train must also wait while the track after the station's end
		// segment is blocked.
		if (trackedRide.operationMode == TrackedRide.OperationMode.BLOCK_SECTIONED_MODE)
		{
			if (trackedRide.isBlocked(trainInStation, stationEndSegment.index))
			{
				return false;
			}
		}

		return base.isReadyToStart();
	}

	protected override bool isReadyToContinueWithSynchronisation()
	{
		// With more than one train: if every train's velocity is exactly 0 and none is parked,
		// synchronisation continues without asking the base.
		if (trackedRide.Track.trains.Count > 1)
		{
			// check if all other trains stopped (velocity == 0)
			bool othersAreStopped = true;
			for (int i = 0; i < trackedRide.Track.trains.Count; i++)
			{
				if (trackedRide.Track.trains[i].velocity != 0)
				{
					othersAreStopped = false;
					break;
				}
			}
			if (othersAreStopped)
			{
				if (!SerializedMonoBehaviour.exists(trainInStation))
				{
					// if there is no train in the station, the synchronisation can continue
					return true;
				}
			}
		}

		return base.isReadyToContinueWithSynchronisation();
	}

	protected override bool letGuestsOut()
	{
		// for races, all guests are already out, there's only one train in the queue where guests exist

		if (SerializedMonoBehaviour.exists(trainInStation))
		{
			// Seat positions are refreshed before unloading. An empty station reports the
			// unloading as done.
			trainInStation.setPositionsOnLetGuestsInOrOut();
			trainInStation.readSeatPositions();
			return trainInStation.letGuestsOut(this);
		}
		return true;
	}

	protected override bool rideIsReadyForNewGuests()
	{
		if (trackedRide.isRace)
		{
			foreach (Train train in trackedRide.Track.trains)
			{
				if (!train.isReadyForLettingGuestsInAndOut())
				{
					return false;
				}
			}

			return true;
		}
		else
		{
			if (SerializedMonoBehaviour.exists(trainInStation))
			{
				return trainInStation.isReadyForLettingGuestsInAndOut();
			}
			return false;
		}
	}

	protected override bool restraintsOpened()
	{
		if (trackedRide.isRace)
		{
			// The &= runs over all trains, so the result is true only if every train is open. An
			// empty train list also gives true.
			bool isOpen = true;
			foreach (Train train in trackedRide.Track.trains)
			{
				isOpen &= train.restraintsOpened();
			}
			return isOpen;
		}
		else
		{
			if (!SerializedMonoBehaviour.exists(trainInStation))
			{
				return false;
			}
			return trainInStation.restraintsOpened();
		}
	}

	protected override bool restraintsClosed()
	{
		if (trackedRide.isRace)
		{
			// Same rule as restraintsOpened: every race train must report closed.
			bool isClosed = true;
			foreach (Train train in trackedRide.Track.trains)
			{
				isClosed &= train.restraintsClosed();
			}
			return isClosed;
		}
		else
		{
			if (!SerializedMonoBehaviour.exists(trainInStation))
			{
				return false;
			}
			return trainInStation.restraintsClosed();
		}
	}

	protected override bool needsToWaitForMoreGuests()
	{
		if (trackedRide.isRace)
		{
			// if one seat is empty -> wait for more guests
			foreach (Train train in trackedRide.Track.trains)
			{
				if (train.needsToWaitForMoreGuests())
				{
					return true;
				}
			}
			return false;
		}
		else
		{
			// A non-race station with no parked train keeps waiting.
			if (!SerializedMonoBehaviour.exists(trainInStation))
			{
				return true;
			}
			return trainInStation.needsToWaitForMoreGuests();
		}
	}

	public override bool guestsAreOut()
	{
		return !trackedRide.guestsAreWalkingToExit(getExit());
	}

	protected override bool shouldLetGuestsIn()
	{
		// Always true, so limiting who enters is left to canLetMoreGuestsIn.
		return true;
	}

	public void onTrainEnteredStation(Train train)
	{
		trainInStation = train;
		changeState(State.ACTIVE);
	}

	//-------------------------------------------------------------
	// Station segments
	//-------------------------------------------------------------

	public override Vector3 getPosition()
	{
		// Before initialize there is no ride, so the origin is returned.
		if (trackedRide == null)
		{
			return Vector3.zero;
		}
		// The track parameter is the end segment's index plus 0.99. With no end segment set,
		// getStationEndIndex gives 0, so the parameter is 0.99.
		return trackedRide.Track.getPoint(getStationEndIndex() + 0.99f, 0);
	}

	public Station getStationStartSegment()
	{
		return stationStartSegment;
	}

	public void setStationStartSegment(Station stationStartSegment)
	{
		this.stationStartSegment = stationStartSegment;
	}

	public void setStationEndSegment(Station stationEndSegment)
	{
		this.stationEndSegment = stationEndSegment;
		updateStationStateDisplay();
	}

	public int getStationEndIndex()
	{
		// An unset end segment maps to index 0.
		if (stationEndSegment == null)
		{
			return 0;
		}

		return stationEndSegment.index;
	}

	private void updateStationStateDisplay()
	{
		// Nothing is built until both the display prefab and the end segment exist.
		if (trackedRide.meshGenerator.stationStateDisplayGO == null || stationEndSegment == null)
		{
			return;
		}

		if (stationStateDisplay != null)
		{
			// The old display is detached before Destroy, because Unity destroys objects only at
			// the end of the frame. The Station it was parented under then gets its colliders
			// rebuilt without it.
			Station st = stationStateDisplay.gameObject.GetComponentInParent<Station>();
			stationStateDisplay.gameObject.transform.parent = null;
			UnityEngine.Object.Destroy(stationStateDisplay.gameObject);
			stationStateDisplay = null;

			//Need to rebuild the colliders since we changed the frame of reference...
			MouseCollisions.Instance.addColliders(st);
		}

		// The new display is parented to the end segment, faced along the tangent at the segment's
		// end and placed at the track pivot of its end point.
		stationStateDisplay = UnityEngine.Object.Instantiate(trackedRide.meshGenerator.stationStateDisplayGO);
		stationStateDisplay.stationController = this;
		stationStateDisplay.transform.parent = stationEndSegment.transform;
		stationStateDisplay.transform.forward = stationEndSegment.getTangentPoint(1);
		stationStateDisplay.transform.position = trackedRide.meshGenerator.getTrackPivot(stationEndSegment.getEndpoint(), stationEndSegment.getNormal(1));
		stationStateDisplay.Initialize();

		//Add colliders for mouse controls on display...
		MouseCollisions.Instance.addColliders(stationEndSegment, stationStateDisplay.gameObject, true);
	}

	public override void cleanup()
	{
		base.cleanup();
		// The state display is owned by this controller, so it is destroyed here as well.
		if (stationStateDisplay != null)
		{
			UnityEngine.Object.Destroy(stationStateDisplay.gameObject);
			stationStateDisplay = null;
		}
	}

	//-------------------------------------------------------------
	// Getter & Setter
	//-------------------------------------------------------------

	public Train getTrainInStation()
	{
		return trainInStation;
	}
	
	public override string getDebugInfo()
	{
		return base.getDebugInfo() + "\nTrain: " + trainInStation;
	}
}
