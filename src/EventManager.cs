/*
 * Provides a single, lazily created hub for game-wide notifications, so that code running anywhere
 * can announce changes while listeners are called later through a main-thread queue. Each
 * notification follows the same pattern: a public event, a public Raise method, a private nested
 * action class and a private trigger method. Raise checks for subscribers, then asks
 * ExecuteOnMainThread.add for an action of the nested type and stores the arguments with set. When
 * that action's trigger runs, it goes back through the static Instance to the private trigger
 * method, which invokes the event. The static __instance field is the only state shared by every
 * event, and OnDestroy resets it.
 */
using UnityEngine;

/// <summary>
/// Lives on a GameObject so that it has a Unity lifetime and OnDestroy can reset the static
/// instance. Listeners normally reach it through Instance rather than through a scene reference.
/// </summary>
public class EventManager : MonoBehaviour
{
	/// <summary>
	/// Subscribers attach here. If nothing is attached when RaiseOnUtilityBuildingAdded is called,
	/// the raise is dropped and is not replayed to handlers added later.
	/// </summary>
	public event OnUtilityBuildingAddedHandler OnUtilityBuildingAdded;
	public delegate void OnUtilityBuildingAddedHandler(UtilityBuilding utilityBuilding);
	
	/// <summary>
	/// The queued form of one OnUtilityBuildingAdded raise. value1, inherited from ActionGeneric,
	/// holds the building passed to set until trigger runs.
	/// </summary>
	private class EventOnUtilityBuildingAdded : ActionGeneric<UtilityBuilding>
	{
		/// <summary>
		/// Calls back through the static Instance rather than a captured manager. If the manager
		/// was destroyed after the raise, this reaches a freshly created manager whose event has no
		/// subscribers, and ?.Invoke does nothing.
		/// </summary>
		public override void trigger()
		{
			Instance.triggerOnUtilityBuildingAdded(value1);
			// Drops the building reference once handlers have run, so this action object no longer
			// keeps the building reachable.
			value1 = null;
		}
	}
	
	/// <summary>
	/// Can be called from any thread. No handler runs here; handlers run only when the queued
	/// action's trigger is invoked.
	/// </summary>
	public void RaiseOnUtilityBuildingAdded(UtilityBuilding utilityBuilding)
	{
		// Skips creating a queued action when there are no listeners. For example, a raise made
		// before any UI has subscribed costs only this null test.
		if (OnUtilityBuildingAdded != null)
		{
			// add returns an action of the nested type, and set stores the building in its value1
			// for later dispatch.
			ExecuteOnMainThread.add<EventOnUtilityBuildingAdded>().set(utilityBuilding);
		}
	}
	/// <summary>
	/// Checks for null again because every handler may have been removed between the raise and the
	/// dispatch.
	/// </summary>
	private void triggerOnUtilityBuildingAdded(UtilityBuilding utilityBuilding) => OnUtilityBuildingAdded?.Invoke(utilityBuilding);

	/// <summary>
	/// Uses the same queue-then-dispatch route as the added event above. A handler that adds and
	/// removes state should subscribe to both before buildings can change.
	/// </summary>
	public event OnUtilityBuildingRemovedHandler OnUtilityBuildingRemoved;
	public delegate void OnUtilityBuildingRemovedHandler(UtilityBuilding utilityBuilding);
	
	private class EventOnUtilityBuildingRemoved : ActionGeneric<UtilityBuilding>
	{
		public override void trigger()
		{
			Instance.triggerOnUtilityBuildingRemoved(value1);
			// Same clearing as for the added event: the removed building is not kept referenced by
			// the action object after dispatch.
			value1 = null;
		}
	}
	
	public void RaiseOnUtilityBuildingRemoved(UtilityBuilding utilityBuilding)
	{
		if (OnUtilityBuildingRemoved != null)
		{
			// The building passed here is only stored. Its state when the handlers run is whatever
			// it is at dispatch time, not at the moment of this call.
			ExecuteOnMainThread.add<EventOnUtilityBuildingRemoved>().set(utilityBuilding);
		}
	}
	private void triggerOnUtilityBuildingRemoved(UtilityBuilding utilityBuilding) => OnUtilityBuildingRemoved?.Invoke(utilityBuilding);

	/// <summary>
	/// Carries an Attraction. OnAttractionRepaired further down uses the same argument type, so a
	/// handler with an Attraction parameter can serve both.
	/// </summary>
	public event OnAttractionAddedHandler OnAttractionAdded;
	public delegate void OnAttractionAddedHandler(Attraction attraction);
	
	private class EventOnAttractionAdded : ActionGeneric<Attraction>
	{
		/// <summary>
		/// Reads value1, which set filled in RaiseOnAttractionAdded, and hands it to the private
		/// invoker.
		/// </summary>
		public override void trigger()
		{
			Instance.triggerOnAttractionAdded(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnAttractionAdded(Attraction attraction)
	{
		if (OnAttractionAdded != null)
		{
			// Like every Raise that takes arguments, this passes them straight to set without
			// checking them. A null attraction is delivered to handlers as null.
			ExecuteOnMainThread.add<EventOnAttractionAdded>().set(attraction);
		}
	}
	private void triggerOnAttractionAdded(Attraction attraction) => OnAttractionAdded?.Invoke(attraction);

	/// <summary>
	/// Subscribers receive the removed attraction at dispatch time, after the Raise call has
	/// already returned.
	/// </summary>
	public event OnAttractionRemovedHandler OnAttractionRemoved;
	public delegate void OnAttractionRemovedHandler(Attraction attraction);
	
	private class EventOnAttractionRemoved : ActionGeneric<Attraction>
	{
		public override void trigger()
		{
			Instance.triggerOnAttractionRemoved(value1);
			// Clearing value1 here stops a removed attraction from staying reachable through this
			// action object.
			value1 = null;
		}
	}
	
	public void RaiseOnAttractionRemoved(Attraction attraction)
	{
		if (OnAttractionRemoved != null)
		{
			ExecuteOnMainThread.add<EventOnAttractionRemoved>().set(attraction);
		}
	}
	private void triggerOnAttractionRemoved(Attraction attraction) => OnAttractionRemoved?.Invoke(attraction);

	/// <summary>
	/// Covers transport systems being added. The removal counterpart follows, with an identical
	/// structure.
	/// </summary>
	public event OnTransportSystemAddedHandler OnTransportSystemAdded;
	public delegate void OnTransportSystemAddedHandler(TransportSystem transportSystem);
	
	private class EventOnTransportSystemAdded : ActionGeneric<TransportSystem>
	{
		public override void trigger()
		{
			Instance.triggerOnTransportSystemAdded(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnTransportSystemAdded(TransportSystem transportSystem)
	{
		if (OnTransportSystemAdded != null)
		{
			// Queued only when at least one subscriber is present at the moment of raising.
			ExecuteOnMainThread.add<EventOnTransportSystemAdded>().set(transportSystem);
		}
	}
	private void triggerOnTransportSystemAdded(TransportSystem transportSystem) => OnTransportSystemAdded?.Invoke(transportSystem);

	public event OnTransportSystemRemovedHandler OnTransportSystemRemoved;
	public delegate void OnTransportSystemRemovedHandler(TransportSystem transportSystem);
	
	/// <summary>
	/// The nested type is private, so only this class can queue its own events through
	/// ExecuteOnMainThread.
	/// </summary>
	private class EventOnTransportSystemRemoved : ActionGeneric<TransportSystem>
	{
		public override void trigger()
		{
			Instance.triggerOnTransportSystemRemoved(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnTransportSystemRemoved(TransportSystem transportSystem)
	{
		if (OnTransportSystemRemoved != null)
		{
			// set stores the transport system in value1 for EventOnTransportSystemRemoved.trigger
			// to read.
			ExecuteOnMainThread.add<EventOnTransportSystemRemoved>().set(transportSystem);
		}
	}
	private void triggerOnTransportSystemRemoved(TransportSystem transportSystem) => OnTransportSystemRemoved?.Invoke(transportSystem);

	public event OnGuestEnteredAttractionHandler OnGuestEnteredAttraction;
	/// <summary>
	/// A two-argument event: handlers receive the guest and the attraction in this order, and set
	/// must be given them in the same order.
	/// </summary>
	public delegate void OnGuestEnteredAttractionHandler(Guest guest, Attraction attraction);
	
	/// <summary>
	/// ActionGeneric with two type arguments gives value1 as the Guest and value2 as the
	/// Attraction.
	/// </summary>
	private class EventOnGuestEnteredAttraction : ActionGeneric<Guest, Attraction>
	{
		public override void trigger()
		{
			Instance.triggerOnGuestEnteredAttraction(value1, value2);
			// Clears both fields because both are references. Leaving either set would keep that
			// object reachable from this action.
			value1 = null;
			value2 = null;
		}
	}
	
	public void RaiseOnGuestEnteredAttraction(Guest guest, Attraction attraction)
	{
		if (OnGuestEnteredAttraction != null)
		{
			// The guest goes into value1 and the attraction into value2. Swapping them would not
			// compile, because the two types differ.
			ExecuteOnMainThread.add<EventOnGuestEnteredAttraction>().set(guest, attraction);
		}
	}
	private void triggerOnGuestEnteredAttraction(Guest guest, Attraction attraction) => OnGuestEnteredAttraction?.Invoke(guest, attraction);

	public event OnGuestLeftAttractionHandler OnGuestLeftAttraction;
	/// <summary>
	/// Mirrors the entered event. The parameter order is the same: guest first, then attraction.
	/// </summary>
	public delegate void OnGuestLeftAttractionHandler(Guest guest, Attraction attraction);
	
	private class EventOnGuestLeftAttraction : ActionGeneric<Guest, Attraction>
	{
		public override void trigger()
		{
			// Passes both stored values in order, then clears each reference.
			Instance.triggerOnGuestLeftAttraction(value1, value2);
			value1 = null;
			value2 = null;
		}
	}
	
	public void RaiseOnGuestLeftAttraction(Guest guest, Attraction attraction)
	{
		if (OnGuestLeftAttraction != null)
		{
			// Queues one action per raise, so a guest leaving several attractions produces that
			// many separate dispatches.
			ExecuteOnMainThread.add<EventOnGuestLeftAttraction>().set(guest, attraction);
		}
	}
	private void triggerOnGuestLeftAttraction(Guest guest, Attraction attraction) => OnGuestLeftAttraction?.Invoke(guest, attraction);

	/// <summary>
	/// Announces an employee being added. OnEmployeeHired further down is a separate event with the
	/// same argument type.
	/// </summary>
	public event OnEmployeeAddedHandler OnEmployeeAdded;
	public delegate void OnEmployeeAddedHandler(Employee employee);
	
	private class EventOnEmployeeAdded : ActionGeneric<Employee>
	{
		public override void trigger()
		{
			Instance.triggerOnEmployeeAdded(value1);
			// The employee reference is dropped after handlers run.
			value1 = null;
		}
	}
	
	public void RaiseOnEmployeeAdded(Employee employee)
	{
		if (OnEmployeeAdded != null)
		{
			ExecuteOnMainThread.add<EventOnEmployeeAdded>().set(employee);
		}
	}
	private void triggerOnEmployeeAdded(Employee employee) => OnEmployeeAdded?.Invoke(employee);

	/// <summary>
	/// Announces an employee being removed. Handlers get the Employee object itself, not an
	/// identifier.
	/// </summary>
	public event OnEmployeeRemovedHandler OnEmployeeRemoved;
	public delegate void OnEmployeeRemovedHandler(Employee employee);
	
	private class EventOnEmployeeRemoved : ActionGeneric<Employee>
	{
		public override void trigger()
		{
			Instance.triggerOnEmployeeRemoved(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnEmployeeRemoved(Employee employee)
	{
		if (OnEmployeeRemoved != null)
		{
			// Uses the same guarded queueing as the other employee events.
			ExecuteOnMainThread.add<EventOnEmployeeRemoved>().set(employee);
		}
	}
	private void triggerOnEmployeeRemoved(Employee employee) => OnEmployeeRemoved?.Invoke(employee);

	public event OnEmployeeTrainingStateChangedHandler OnEmployeeTrainingStateChanged;
	/// <summary>
	/// Carries only the employee. Handlers read the new training state from that object when they
	/// run.
	/// </summary>
	public delegate void OnEmployeeTrainingStateChangedHandler(Employee employee);
	
	private class EventOnEmployeeTrainingStateChanged : ActionGeneric<Employee>
	{
		public override void trigger()
		{
			Instance.triggerOnEmployeeTrainingStateChanged(value1);
			// Clears the employee once the state-change handlers have finished.
			value1 = null;
		}
	}
	
	public void RaiseOnEmployeeTrainingStateChanged(Employee employee)
	{
		if (OnEmployeeTrainingStateChanged != null)
		{
			ExecuteOnMainThread.add<EventOnEmployeeTrainingStateChanged>().set(employee);
		}
	}
	private void triggerOnEmployeeTrainingStateChanged(Employee employee) => OnEmployeeTrainingStateChanged?.Invoke(employee);

	public event OnGuestAddedHandler OnGuestAdded;
	/// <summary>
	/// Announces a guest object being added. This is a separate event from OnGuestEnteredPark and
	/// OnGuestCountChanged, and each must be subscribed on its own.
	/// </summary>
	public delegate void OnGuestAddedHandler(Guest guest);
	
	private class EventOnGuestAdded : ActionGeneric<Guest>
	{
		public override void trigger()
		{
			Instance.triggerOnGuestAdded(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnGuestAdded(Guest guest)
	{
		if (OnGuestAdded != null)
		{
			// Dropped when nobody listens, as with every Raise in this class.
			ExecuteOnMainThread.add<EventOnGuestAdded>().set(guest);
		}
	}
	private void triggerOnGuestAdded(Guest guest) => OnGuestAdded?.Invoke(guest);

	public event OnGuestRemovedHandler OnGuestRemoved;
	/// <summary>
	/// Each guest removal queues one action carrying that guest.
	/// </summary>
	public delegate void OnGuestRemovedHandler(Guest guest);
	
	private class EventOnGuestRemoved : ActionGeneric<Guest>
	{
		public override void trigger()
		{
			Instance.triggerOnGuestRemoved(value1);
			// Releases the guest reference after dispatch.
			value1 = null;
		}
	}
	
	public void RaiseOnGuestRemoved(Guest guest)
	{
		if (OnGuestRemoved != null)
		{
			ExecuteOnMainThread.add<EventOnGuestRemoved>().set(guest);
		}
	}
	private void triggerOnGuestRemoved(Guest guest) => OnGuestRemoved?.Invoke(guest);

	public event OnPersonDiedHandler OnPersonDied;
	/// <summary>
	/// Pairs the person with a DeathReason, which handlers receive as the second argument.
	/// </summary>
	public delegate void OnPersonDiedHandler(Person person, DeathReason reason);
	
	private class EventOnPersonDied : ActionGeneric<Person, DeathReason>
	{
		public override void trigger()
		{
			Instance.triggerOnPersonDied(value1, value2);
			// Only value1 is reset here. The DeathReason in value2 is left as it is after
			// dispatch.
			value1 = null;
		}
	}
	
	public void RaiseOnPersonDied(Person person, DeathReason reason)
	{
		if (OnPersonDied != null)
		{
			// The person is stored in value1 and the reason in value2.
			ExecuteOnMainThread.add<EventOnPersonDied>().set(person, reason);
		}
	}
	private void triggerOnPersonDied(Person person, DeathReason reason) => OnPersonDied?.Invoke(person, reason);

	public event OnGuestEnteredParkHandler OnGuestEnteredPark;
	/// <summary>
	/// Fired for a guest entering the park, which is separate from OnGuestAdded above.
	/// </summary>
	public delegate void OnGuestEnteredParkHandler(Guest guest);
	
	private class EventOnGuestEnteredPark : ActionGeneric<Guest>
	{
		public override void trigger()
		{
			Instance.triggerOnGuestEnteredPark(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnGuestEnteredPark(Guest guest)
	{
		if (OnGuestEnteredPark != null)
		{
			// The guest is stored now, and the OnGuestEnteredPark handlers receive it at dispatch.
			ExecuteOnMainThread.add<EventOnGuestEnteredPark>().set(guest);
		}
	}
	private void triggerOnGuestEnteredPark(Guest guest) => OnGuestEnteredPark?.Invoke(guest);

	public event OnGuestLeftParkHandler OnGuestLeftPark;
	/// <summary>
	/// The counterpart of OnGuestEnteredPark, with the same single Guest argument.
	/// </summary>
	public delegate void OnGuestLeftParkHandler(Guest guest);
	
	private class EventOnGuestLeftPark : ActionGeneric<Guest>
	{
		public override void trigger()
		{
			Instance.triggerOnGuestLeftPark(value1);
			// Clears the stored guest after the leave handlers have run.
			value1 = null;
		}
	}
	
	public void RaiseOnGuestLeftPark(Guest guest)
	{
		if (OnGuestLeftPark != null)
		{
			ExecuteOnMainThread.add<EventOnGuestLeftPark>().set(guest);
		}
	}
	private void triggerOnGuestLeftPark(Guest guest) => OnGuestLeftPark?.Invoke(guest);

	public event OnShopAddedHandler OnShopAdded;
	/// <summary>
	/// Shop events share one argument type. OnShopCleaned further down adds a bool.
	/// </summary>
	public delegate void OnShopAddedHandler(Shop shop);
	
	private class EventOnShopAdded : ActionGeneric<Shop>
	{
		public override void trigger()
		{
			Instance.triggerOnShopAdded(value1);
			// Clears the shop reference once handlers have run.
			value1 = null;
		}
	}
	
	public void RaiseOnShopAdded(Shop shop)
	{
		if (OnShopAdded != null)
		{
			ExecuteOnMainThread.add<EventOnShopAdded>().set(shop);
		}
	}
	private void triggerOnShopAdded(Shop shop) => OnShopAdded?.Invoke(shop);

	public event OnShopRemovedHandler OnShopRemoved;
	/// <summary>
	/// Handlers receive the removed shop at dispatch time.
	/// </summary>
	public delegate void OnShopRemovedHandler(Shop shop);
	
	private class EventOnShopRemoved : ActionGeneric<Shop>
	{
		public override void trigger()
		{
			Instance.triggerOnShopRemoved(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnShopRemoved(Shop shop)
	{
		if (OnShopRemoved != null)
		{
			// Queued for later dispatch rather than invoked inline.
			ExecuteOnMainThread.add<EventOnShopRemoved>().set(shop);
		}
	}
	private void triggerOnShopRemoved(Shop shop) => OnShopRemoved?.Invoke(shop);

	/// <summary>
	/// A notification with no arguments, so handlers take no parameters.
	/// </summary>
	public event OnGameSavedHandler OnGameSaved;
	public delegate void OnGameSavedHandler();
	
	/// <summary>
	/// Implements IQueuedAction directly instead of ActionGeneric, because there is no value to
	/// store. There is therefore nothing to set or clear.
	/// </summary>
	private class EventOnGameSaved : IQueuedAction
	{
		public void trigger()
		{
			Instance.triggerOnGameSaved();
		}
	}
	
	public void RaiseOnGameSaved()
	{
		if (OnGameSaved != null)
		{
			// add is called without set, since this action carries no data.
			ExecuteOnMainThread.add<EventOnGameSaved>();
		}
	}
	private void triggerOnGameSaved() => OnGameSaved?.Invoke();

	public event OnRainingChangedHandler OnRainingChanged;
	/// <summary>
	/// Handlers receive the new raining state as a bool.
	/// </summary>
	public delegate void OnRainingChangedHandler(bool raining);
	
	/// <summary>
	/// value1 is a bool, a value type, so there is no reference to release after trigger. This is
	/// why it is not reset.
	/// </summary>
	private class EventOnRainingChanged : ActionGeneric<bool>
	{
		public override void trigger()
		{
			Instance.triggerOnRainingChanged(value1);
		}
	}
	
	public void RaiseOnRainingChanged(bool raining)
	{
		if (OnRainingChanged != null)
		{
			// The bool is copied into value1, so later changes to the caller's variable do not
			// affect what handlers see.
			ExecuteOnMainThread.add<EventOnRainingChanged>().set(raining);
		}
	}
	private void triggerOnRainingChanged(bool raining) => OnRainingChanged?.Invoke(raining);

	/// <summary>
	/// Takes no arguments and uses the same IQueuedAction route as OnGameSaved.
	/// </summary>
	public event OnStartPlayingParkHandler OnStartPlayingPark;
	public delegate void OnStartPlayingParkHandler();
	
	private class EventOnStartPlayingPark : IQueuedAction
	{
		public void trigger()
		{
			Instance.triggerOnStartPlayingPark();
		}
	}
	
	public void RaiseOnStartPlayingPark()
	{
		if (OnStartPlayingPark != null)
		{
			// Queues an argument-free action when at least one listener exists.
			ExecuteOnMainThread.add<EventOnStartPlayingPark>();
		}
	}
	private void triggerOnStartPlayingPark() => OnStartPlayingPark?.Invoke();

	public event OnMoneyChangedHandler OnMoneyChanged;
	/// <summary>
	/// Carries the new money total as a double. The profit events below use float.
	/// </summary>
	public delegate void OnMoneyChangedHandler(double newMoney);
	
	private class EventOnMoneyChanged : ActionGeneric<double>
	{
		public override void trigger()
		{
			// The double in value1 is passed through unchanged. No reset is needed for a value
			// type.
			Instance.triggerOnMoneyChanged(value1);
		}
	}
	
	public void RaiseOnMoneyChanged(double newMoney)
	{
		if (OnMoneyChanged != null)
		{
			ExecuteOnMainThread.add<EventOnMoneyChanged>().set(newMoney);
		}
	}
	private void triggerOnMoneyChanged(double newMoney) => OnMoneyChanged?.Invoke(newMoney);

	public event OnProfitChangedHandler OnProfitChanged;
	/// <summary>
	/// Carries a single float.
	/// </summary>
	public delegate void OnProfitChangedHandler(float newProfit);
	
	private class EventOnProfitChanged : ActionGeneric<float>
	{
		public override void trigger()
		{
			// Reads the float stored by RaiseOnProfitChanged.
			Instance.triggerOnProfitChanged(value1);
		}
	}
	
	public void RaiseOnProfitChanged(float newProfit)
	{
		if (OnProfitChanged != null)
		{
			ExecuteOnMainThread.add<EventOnProfitChanged>().set(newProfit);
		}
	}
	private void triggerOnProfitChanged(float newProfit) => OnProfitChanged?.Invoke(newProfit);

	/// <summary>
	/// This event is declared with the OnProfitChangedHandler delegate type, so subscribers attach
	/// handlers matching that single-float signature.
	/// </summary>
	public event OnProfitChangedHandler OnOperatingProfitChanged;
	public delegate void OnOperatingProfitChangedHandler(float newOperatingProfit);
	
	private class EventOnOperatingProfitChanged : ActionGeneric<float>
	{
		public override void trigger()
		{
			Instance.triggerOnOperatingProfitChanged(value1);
		}
	}
	
	public void RaiseOnOperatingProfitChanged(float newOperatingProfit)
	{
		if (OnOperatingProfitChanged != null)
		{
			// The value is stored in EventOnOperatingProfitChanged, a separate action type from
			// the plain profit event.
			ExecuteOnMainThread.add<EventOnOperatingProfitChanged>().set(newOperatingProfit);
		}
	}
	private void triggerOnOperatingProfitChanged(float newOperatingProfit) => OnOperatingProfitChanged?.Invoke(newOperatingProfit);

	public event OnGuestCountChangedHandler OnGuestCountChanged;
	/// <summary>
	/// Carries the new guest count as an int.
	/// </summary>
	public delegate void OnGuestCountChangedHandler(int newGuestCount);
	
	private class EventOnGuestCountChanged : ActionGeneric<int>
	{
		public override void trigger()
		{
			Instance.triggerOnGuestCountChanged(value1);
		}
	}
	
	public void RaiseOnGuestCountChanged(int newGuestCount)
	{
		if (OnGuestCountChanged != null)
		{
			// Each count change queues its own action, and each is dispatched separately.
			ExecuteOnMainThread.add<EventOnGuestCountChanged>().set(newGuestCount);
		}
	}
	private void triggerOnGuestCountChanged(int newGuestCount) => OnGuestCountChanged?.Invoke(newGuestCount);

	public event OnBlueprintBuildStartedHandler OnBlueprintBuildStarted;
	/// <summary>
	/// Carries the same BlueprintFile type as OnBlueprintBuilt, so one handler can serve both the
	/// started and the built events.
	/// </summary>
	public delegate void OnBlueprintBuildStartedHandler(BlueprintFile blueprintFile);

	private class EventOnBlueprintBuildStarted : ActionGeneric<BlueprintFile>
	{
		public override void trigger()
		{
			Instance.triggerOnBlueprintBuildStarted(value1);
		}
	}

	public void RaiseOnBlueprintBuildStarted(BlueprintFile blueprintFile)
	{
		if (OnBlueprintBuildStarted != null)
		{
			// Queued only when a listener is present at the time of raising.
			ExecuteOnMainThread.add<EventOnBlueprintBuildStarted>().set(blueprintFile);
		}
	}
	private void triggerOnBlueprintBuildStarted(BlueprintFile blueprintFile) => OnBlueprintBuildStarted?.Invoke(blueprintFile);
	
	public event OnBlueprintBuiltHandler OnBlueprintBuilt;
	/// <summary>
	/// Handlers receive the blueprint file whose build finished.
	/// </summary>
	public delegate void OnBlueprintBuiltHandler(BlueprintFile blueprintFile);
	
	private class EventOnBlueprintBuilt : ActionGeneric<BlueprintFile>
	{
		public override void trigger()
		{
			Instance.triggerOnBlueprintBuilt(value1);
		}
	}
	
	public void RaiseOnBlueprintBuilt(BlueprintFile blueprintFile)
	{
		if (OnBlueprintBuilt != null)
		{
			// set stores the blueprint file for the EventOnBlueprintBuilt dispatch.
			ExecuteOnMainThread.add<EventOnBlueprintBuilt>().set(blueprintFile);
		}
	}
	private void triggerOnBlueprintBuilt(BlueprintFile blueprintFile) => OnBlueprintBuilt?.Invoke(blueprintFile);

	public event OnTimeSpeedChangedHandler OnTimeSpeedChanged;
	/// <summary>
	/// The only three-argument event here. The old speed, the new speed and the user flag reach
	/// handlers in that order.
	/// </summary>
	public delegate void OnTimeSpeedChangedHandler(float oldTimeSpeed, float newTimeSpeed, bool triggeredByUser);
	
	/// <summary>
	/// value1 holds the old speed, value2 the new speed and value3 whether a user triggered the
	/// change. Because both speeds are float, swapping them in a call still compiles but reverses
	/// the change.
	/// </summary>
	private class EventOnTimeSpeedChanged : ActionGeneric<float, float, bool>
	{
		public override void trigger()
		{
			Instance.triggerOnTimeSpeedChanged(value1, value2, value3);
		}
	}
	
	public void RaiseOnTimeSpeedChanged(float oldTimeSpeed, float newTimeSpeed, bool triggeredByUser)
	{
		if (OnTimeSpeedChanged != null)
		{
			// The argument order must match the delegate. For example, going from 1 to 3 at a
			// user's request must be passed as 1, 3, true.
			ExecuteOnMainThread.add<EventOnTimeSpeedChanged>().set(oldTimeSpeed, newTimeSpeed, triggeredByUser);
		}
	}
	private void triggerOnTimeSpeedChanged(float oldTimeSpeed, float newTimeSpeed, bool triggeredByUser) => OnTimeSpeedChanged?.Invoke(oldTimeSpeed, newTimeSpeed, triggeredByUser);

	public event OnDayNightAutoChangedHandler OnDayNightAutoChanged;
	/// <summary>
	/// Carries whether the day-night cycle is automatic.
	/// </summary>
	public delegate void OnDayNightAutoChangedHandler(bool auto);
	
	private class EventOnDayNightAutoChanged : ActionGeneric<bool>
	{
		public override void trigger()
		{
			Instance.triggerOnDayNightAutoChanged(value1);
		}
	}
	
	public void RaiseOnDayNightAutoChanged(bool auto)
	{
		if (OnDayNightAutoChanged != null)
		{
			// The bool is stored by value in value1.
			ExecuteOnMainThread.add<EventOnDayNightAutoChanged>().set(auto);
		}
	}
	private void triggerOnDayNightAutoChanged(bool auto) => OnDayNightAutoChanged?.Invoke(auto);

	public event OnMonthChangedHandler OnMonthChanged;
	/// <summary>
	/// Takes no arguments. Handlers read the new month from wherever it is kept.
	/// </summary>
	public delegate void OnMonthChangedHandler();
	
	private class EventOnMonthChanged : IQueuedAction
	{
		public void trigger()
		{
			Instance.triggerOnMonthChanged();
		}
	}
	
	public void RaiseOnMonthChanged()
	{
		if (OnMonthChanged != null)
		{
			ExecuteOnMainThread.add<EventOnMonthChanged>();
		}
	}
	private void triggerOnMonthChanged() => OnMonthChanged?.Invoke();

	public event OnMonthlyTransactionsFinishedHandler OnMonthlyTransactionsFinished;
	/// <summary>
	/// A separate no-argument event, queued with its own action type.
	/// </summary>
	public delegate void OnMonthlyTransactionsFinishedHandler();
	
	private class EventOnMonthlyTransactionsFinished : IQueuedAction
	{
		public void trigger()
		{
			Instance.triggerOnMonthlyTransactionsFinished();
		}
	}
	
	public void RaiseOnMonthlyTransactionsFinished()
	{
		if (OnMonthlyTransactionsFinished != null)
		{
			// Listeners of this event and of OnMonthChanged are dispatched as separate actions.
			ExecuteOnMainThread.add<EventOnMonthlyTransactionsFinished>();
		}
	}
	private void triggerOnMonthlyTransactionsFinished() => OnMonthlyTransactionsFinished?.Invoke();

	public event OnWeekChangedHandler OnWeekChanged;
	/// <summary>
	/// Carries the new week number.
	/// </summary>
	public delegate void OnWeekChangedHandler(int newWeek);
	
	private class EventOnWeekChanged : ActionGeneric<int>
	{
		public override void trigger()
		{
			Instance.triggerOnWeekChanged(value1);
		}
	}
	
	public void RaiseOnWeekChanged(int newWeek)
	{
		if (OnWeekChanged != null)
		{
			ExecuteOnMainThread.add<EventOnWeekChanged>().set(newWeek);
		}
	}
	private void triggerOnWeekChanged(int newWeek) => OnWeekChanged?.Invoke(newWeek);

	public event OnTemperatureChangedHandler OnTemperatureChanged;
	/// <summary>
	/// Takes no arguments. Handlers must read the current temperature themselves.
	/// </summary>
	public delegate void OnTemperatureChangedHandler();
	
	private class EventOnTemperatureChanged : IQueuedAction
	{
		public void trigger()
		{
			Instance.triggerOnTemperatureChanged();
		}
	}
	
	public void RaiseOnTemperatureChanged()
	{
		if (OnTemperatureChanged != null)
		{
			ExecuteOnMainThread.add<EventOnTemperatureChanged>();
		}
	}
	private void triggerOnTemperatureChanged() => OnTemperatureChanged?.Invoke();

	public event OnNightModeChangedHandler OnNightModeChanged;
	/// <summary>
	/// Carries whether night mode is now on.
	/// </summary>
	public delegate void OnNightModeChangedHandler(bool isNightMode);
	
	private class EventOnNightModeChanged : ActionGeneric<bool>
	{
		public override void trigger()
		{
			Instance.triggerOnNightModeChanged(value1);
		}
	}
	
	public void RaiseOnNightModeChanged(bool isNightMode)
	{
		if (OnNightModeChanged != null)
		{
			ExecuteOnMainThread.add<EventOnNightModeChanged>().set(isNightMode);
		}
	}
	private void triggerOnNightModeChanged(bool isNightMode) => OnNightModeChanged?.Invoke(isNightMode);

	public event OnWeatherChangedHandler OnWeatherChanged;
	/// <summary>
	/// A no-argument notification that uses the IQueuedAction route.
	/// </summary>
	public delegate void OnWeatherChangedHandler();
	
	private class EventOnWeatherChanged : IQueuedAction
	{
		public void trigger()
		{
			Instance.triggerOnWeatherChanged();
		}
	}
	
	public void RaiseOnWeatherChanged()
	{
		if (OnWeatherChanged != null)
		{
			ExecuteOnMainThread.add<EventOnWeatherChanged>();
		}
	}
	private void triggerOnWeatherChanged() => OnWeatherChanged?.Invoke();

	public event OnNewParkRatingHandler OnNewParkRating;
	/// <summary>
	/// Carries the new Rating object.
	/// </summary>
	public delegate void OnNewParkRatingHandler(Rating rating);
	
	private class EventOnNewParkRating : ActionGeneric<Rating>
	{
		public override void trigger()
		{
			Instance.triggerOnNewParkRating(value1);
		}
	}
	
	public void RaiseOnNewParkRating(Rating rating)
	{
		if (OnNewParkRating != null)
		{
			ExecuteOnMainThread.add<EventOnNewParkRating>().set(rating);
		}
	}
	private void triggerOnNewParkRating(Rating rating) => OnNewParkRating?.Invoke(rating);

	public event OnParkRatingChangedHandler OnParkRatingChanged;
	/// <summary>
	/// A no-argument event, separate from OnNewParkRating, which passes the Rating itself.
	/// </summary>
	public delegate void OnParkRatingChangedHandler();
	
	private class EventOnParkRatingChanged : IQueuedAction
	{
		public void trigger()
		{
			Instance.triggerOnParkRatingChanged();
		}
	}
	
	public void RaiseOnParkRatingChanged()
	{
		if (OnParkRatingChanged != null)
		{
			ExecuteOnMainThread.add<EventOnParkRatingChanged>();
		}
	}
	private void triggerOnParkRatingChanged() => OnParkRatingChanged?.Invoke();

	public event OnNewThoughtHandler OnNewThought;
	/// <summary>
	/// Carries the person whose thought is new.
	/// </summary>
	public delegate void OnNewThoughtHandler(Person person);
	
	private class EventOnNewThought : ActionGeneric<Person>
	{
		public override void trigger()
		{
			Instance.triggerOnNewThought(value1);
		}
	}
	
	public void RaiseOnNewThought(Person person)
	{
		if (OnNewThought != null)
		{
			ExecuteOnMainThread.add<EventOnNewThought>().set(person);
		}
	}
	private void triggerOnNewThought(Person person) => OnNewThought?.Invoke(person);

	public event OnAudioMixChangedHandler OnAudioMixChanged;
	/// <summary>
	/// A no-argument event, queued the same way as the other parameterless events.
	/// </summary>
	public delegate void OnAudioMixChangedHandler();
	
	private class EventOnAudioMixChanged : IQueuedAction
	{
		public void trigger()
		{
			Instance.triggerOnAudioMixChanged();
		}
	}
	
	public void RaiseOnAudioMixChanged()
	{
		if (OnAudioMixChanged != null)
		{
			ExecuteOnMainThread.add<EventOnAudioMixChanged>();
		}
	}
	private void triggerOnAudioMixChanged() => OnAudioMixChanged?.Invoke();

	public event OnTransactionHandler OnTransaction;
	/// <summary>
	/// Pairs an amount with a MonthlyTransactions.Transaction value, which handlers receive as the
	/// second argument.
	/// </summary>
	public delegate void OnTransactionHandler(float value, MonthlyTransactions.Transaction transactionType);
	
	private class EventOnTransaction : ActionGeneric<float, MonthlyTransactions.Transaction>
	{
		public override void trigger()
		{
			Instance.triggerOnTransaction(value1, value2);
		}
	}
	
	public void RaiseOnTransaction(float value, MonthlyTransactions.Transaction transactionType)
	{
		if (OnTransaction != null)
		{
			// The amount is stored in value1 and the transaction type in value2.
			ExecuteOnMainThread.add<EventOnTransaction>().set(value, transactionType);
		}
	}
	private void triggerOnTransaction(float value, MonthlyTransactions.Transaction transactionType) => OnTransaction?.Invoke(value, transactionType);

	public event OnAttractionRepairedHandler OnAttractionRepaired;
	/// <summary>
	/// Carries an Attraction, like OnAttractionAdded.
	/// </summary>
	public delegate void OnAttractionRepairedHandler(Attraction attraction);
	
	private class EventOnAttractionRepaired : ActionGeneric<Attraction>
	{
		public override void trigger()
		{
			Instance.triggerOnAttractionRepaired(value1);
			// Clears the repaired attraction's reference after dispatch.
			value1 = null;
		}
	}
	
	public void RaiseOnAttractionRepaired(Attraction attraction)
	{
		if (OnAttractionRepaired != null)
		{
			ExecuteOnMainThread.add<EventOnAttractionRepaired>().set(attraction);
		}
	}
	private void triggerOnAttractionRepaired(Attraction attraction) => OnAttractionRepaired?.Invoke(attraction);

	public event OnToiletCleanedHandler OnToiletCleaned;
	/// <summary>
	/// Carries the cleaned Toilet.
	/// </summary>
	public delegate void OnToiletCleanedHandler(Toilet toilet);
	
	private class EventOnToiletCleaned : ActionGeneric<Toilet>
	{
		public override void trigger()
		{
			Instance.triggerOnToiletCleaned(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnToiletCleaned(Toilet toilet)
	{
		if (OnToiletCleaned != null)
		{
			ExecuteOnMainThread.add<EventOnToiletCleaned>().set(toilet);
		}
	}
	private void triggerOnToiletCleaned(Toilet toilet) => OnToiletCleaned?.Invoke(toilet);

	public event OnShopCleanedHandler OnShopCleaned;
	/// <summary>
	/// The bool tells handlers whether the cleaning was manual.
	/// </summary>
	public delegate void OnShopCleanedHandler(Shop shop, bool manually);
	
	private class EventOnShopCleaned : ActionGeneric<Shop, bool>
	{
		public override void trigger()
		{
			Instance.triggerOnShopCleaned(value1, value2);
			// Only value1 is cleared. value2 is a bool, which holds no reference.
			value1 = null;
		}
	}
	
	public void RaiseOnShopCleaned(Shop shop, bool manually)
	{
		if (OnShopCleaned != null)
		{
			ExecuteOnMainThread.add<EventOnShopCleaned>().set(shop, manually);
		}
	}
	private void triggerOnShopCleaned(Shop shop, bool manually) => OnShopCleaned?.Invoke(shop, manually);

	public event OnToiletUsedHandler OnToiletUsed;
	/// <summary>
	/// Carries the Person who used the toilet.
	/// </summary>
	public delegate void OnToiletUsedHandler(Person person);
	
	private class EventOnToiletUsed : ActionGeneric<Person>
	{
		public override void trigger()
		{
			Instance.triggerOnToiletUsed(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnToiletUsed(Person person)
	{
		if (OnToiletUsed != null)
		{
			ExecuteOnMainThread.add<EventOnToiletUsed>().set(person);
		}
	}
	private void triggerOnToiletUsed(Person person) => OnToiletUsed?.Invoke(person);

	public event OnFirstAidRoomUsedHandler OnFirstAidRoomUsed;
	/// <summary>
	/// Carries a Person in the same way as OnToiletUsed.
	/// </summary>
	public delegate void OnFirstAidRoomUsedHandler(Person person);
	
	private class EventOnFirstAidRoomUsed : ActionGeneric<Person>
	{
		public override void trigger()
		{
			Instance.triggerOnFirstAidRoomUsed(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnFirstAidRoomUsed(Person person)
	{
		if (OnFirstAidRoomUsed != null)
		{
			ExecuteOnMainThread.add<EventOnFirstAidRoomUsed>().set(person);
		}
	}
	private void triggerOnFirstAidRoomUsed(Person person) => OnFirstAidRoomUsed?.Invoke(person);

	public event OnTrashCleanedHandler OnTrashCleaned;
	/// <summary>
	/// Carries the cleaned Trash object, which is released from value1 after dispatch.
	/// </summary>
	public delegate void OnTrashCleanedHandler(Trash trash);
	
	private class EventOnTrashCleaned : ActionGeneric<Trash>
	{
		public override void trigger()
		{
			Instance.triggerOnTrashCleaned(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnTrashCleaned(Trash trash)
	{
		if (OnTrashCleaned != null)
		{
			ExecuteOnMainThread.add<EventOnTrashCleaned>().set(trash);
		}
	}
	private void triggerOnTrashCleaned(Trash trash) => OnTrashCleaned?.Invoke(trash);

	public event OnVandalBannedHandler OnVandalBanned;
	/// <summary>
	/// Passes the banned guest together with whether the ban was manual.
	/// </summary>
	public delegate void OnVandalBannedHandler(Guest vandal, bool manually);
	
	private class EventOnVandalBanned : ActionGeneric<Guest, bool>
	{
		public override void trigger()
		{
			Instance.triggerOnVandalBanned(value1, value2);
			// Releases the guest reference. The bool in value2 needs no reset.
			value1 = null;
		}
	}
	
	public void RaiseOnVandalBanned(Guest vandal, bool manually)
	{
		if (OnVandalBanned != null)
		{
			ExecuteOnMainThread.add<EventOnVandalBanned>().set(vandal, manually);
		}
	}
	private void triggerOnVandalBanned(Guest vandal, bool manually) => OnVandalBanned?.Invoke(vandal, manually);

	public event OnGuestEntertainedHandler OnGuestEntertained;
	/// <summary>
	/// Carries the guest who was entertained.
	/// </summary>
	public delegate void OnGuestEntertainedHandler(Guest entertained);
	
	private class EventOnGuestEntertained : ActionGeneric<Guest>
	{
		public override void trigger()
		{
			Instance.triggerOnGuestEntertained(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnGuestEntertained(Guest entertained)
	{
		if (OnGuestEntertained != null)
		{
			ExecuteOnMainThread.add<EventOnGuestEntertained>().set(entertained);
		}
	}
	private void triggerOnGuestEntertained(Guest entertained) => OnGuestEntertained?.Invoke(entertained);

	public event OnBinEmptiedHandler OnBinEmptied;
	/// <summary>
	/// Carries the emptied TrashBin.
	/// </summary>
	public delegate void OnBinEmptiedHandler(TrashBin bin);
	
	private class EventOnBinEmptied : ActionGeneric<TrashBin>
	{
		public override void trigger()
		{
			Instance.triggerOnBinEmptied(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnBinEmptied(TrashBin bin)
	{
		if (OnBinEmptied != null)
		{
			ExecuteOnMainThread.add<EventOnBinEmptied>().set(bin);
		}
	}
	private void triggerOnBinEmptied(TrashBin bin) => OnBinEmptied?.Invoke(bin);

	public event OnCrateDeliveredHandler OnCrateDelivered;
	/// <summary>
	/// Carries a ResourceDelivery object.
	/// </summary>
	public delegate void OnCrateDeliveredHandler(ResourceDelivery delivery);
	
	private class EventOnCrateDelivered : ActionGeneric<ResourceDelivery>
	{
		public override void trigger()
		{
			Instance.triggerOnCrateDelivered(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnCrateDelivered(ResourceDelivery delivery)
	{
		if (OnCrateDelivered != null)
		{
			ExecuteOnMainThread.add<EventOnCrateDelivered>().set(delivery);
		}
	}
	private void triggerOnCrateDelivered(ResourceDelivery delivery) => OnCrateDelivered?.Invoke(delivery);

	public event OnBuildableObjectBuiltHandler OnBuildableObjectBuilt;
	/// <summary>
	/// Carries the BuildableObject that was built. The removal counterpart follows.
	/// </summary>
	public delegate void OnBuildableObjectBuiltHandler(BuildableObject buildableObject);
	
	private class EventOnBuildableObjectBuilt : ActionGeneric<BuildableObject>
	{
		public override void trigger()
		{
			Instance.triggerOnBuildableObjectBuilt(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnBuildableObjectBuilt(BuildableObject buildableObject)
	{
		if (OnBuildableObjectBuilt != null)
		{
			// Queued only while at least one listener is attached.
			ExecuteOnMainThread.add<EventOnBuildableObjectBuilt>().set(buildableObject);
		}
	}
	private void triggerOnBuildableObjectBuilt(BuildableObject buildableObject) => OnBuildableObjectBuilt?.Invoke(buildableObject);

	public event OnBuildableObjectRemovedHandler OnBuildableObjectRemoved;
	/// <summary>
	/// Handlers receive the removed object at dispatch time.
	/// </summary>
	public delegate void OnBuildableObjectRemovedHandler(BuildableObject buildableObject);
	
	private class EventOnBuildableObjectRemoved : ActionGeneric<BuildableObject>
	{
		public override void trigger()
		{
			Instance.triggerOnBuildableObjectRemoved(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnBuildableObjectRemoved(BuildableObject buildableObject)
	{
		if (OnBuildableObjectRemoved != null)
		{
			ExecuteOnMainThread.add<EventOnBuildableObjectRemoved>().set(buildableObject);
		}
	}
	private void triggerOnBuildableObjectRemoved(BuildableObject buildableObject) => OnBuildableObjectRemoved?.Invoke(buildableObject);

	public event OnResearchUnlockHandler OnResearchUnlock;
	/// <summary>
	/// Passes a string name. Because strings are references, value1 is cleared after trigger.
	/// </summary>
	public delegate void OnResearchUnlockHandler(string referenceName);
	
	private class EventOnResearchUnlock : ActionGeneric<string>
	{
		public override void trigger()
		{
			Instance.triggerOnResearchUnlock(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnResearchUnlock(string referenceName)
	{
		if (OnResearchUnlock != null)
		{
			ExecuteOnMainThread.add<EventOnResearchUnlock>().set(referenceName);
		}
	}
	private void triggerOnResearchUnlock(string referenceName) => OnResearchUnlock?.Invoke(referenceName);

	public event OnCampaignEndedHandler OnCampaignEnded;
	/// <summary>
	/// Carries the AbstractCampaign that ended.
	/// </summary>
	public delegate void OnCampaignEndedHandler(AbstractCampaign campaign);
	
	private class EventOnCampaignEnded : ActionGeneric<AbstractCampaign>
	{
		public override void trigger()
		{
			Instance.triggerOnCampaignEnded(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnCampaignEnded(AbstractCampaign campaign)
	{
		if (OnCampaignEnded != null)
		{
			ExecuteOnMainThread.add<EventOnCampaignEnded>().set(campaign);
		}
	}
	private void triggerOnCampaignEnded(AbstractCampaign campaign) => OnCampaignEnded?.Invoke(campaign);

	public event OnMoneyWithdrawnHandler OnMoneyWithdrawn;
	/// <summary>
	/// Carries the withdrawn amount as a float.
	/// </summary>
	public delegate void OnMoneyWithdrawnHandler(float amount);
	
	private class EventOnMoneyWithdrawn : ActionGeneric<float>
	{
		public override void trigger()
		{
			Instance.triggerOnMoneyWithdrawn(value1);
		}
	}
	
	public void RaiseOnMoneyWithdrawn(float amount)
	{
		if (OnMoneyWithdrawn != null)
		{
			ExecuteOnMainThread.add<EventOnMoneyWithdrawn>().set(amount);
		}
	}
	private void triggerOnMoneyWithdrawn(float amount) => OnMoneyWithdrawn?.Invoke(amount);

	public event OnProductBoughtHandler OnProductBought;
	/// <summary>
	/// Carries the bought Product.
	/// </summary>
	public delegate void OnProductBoughtHandler(Product product);
	
	private class EventOnProductBought : ActionGeneric<Product>
	{
		public override void trigger()
		{
			Instance.triggerOnProductBought(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnProductBought(Product product)
	{
		if (OnProductBought != null)
		{
			ExecuteOnMainThread.add<EventOnProductBought>().set(product);
		}
	}
	private void triggerOnProductBought(Product product) => OnProductBought?.Invoke(product);

	public event OnEmployeeHiredHandler OnEmployeeHired;
	/// <summary>
	/// Carries the hired Employee. This is separate from OnEmployeeAdded.
	/// </summary>
	public delegate void OnEmployeeHiredHandler(Employee employee);
	
	private class EventOnEmployeeHired : ActionGeneric<Employee>
	{
		public override void trigger()
		{
			Instance.triggerOnEmployeeHired(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnEmployeeHired(Employee employee)
	{
		if (OnEmployeeHired != null)
		{
			ExecuteOnMainThread.add<EventOnEmployeeHired>().set(employee);
		}
	}
	private void triggerOnEmployeeHired(Employee employee) => OnEmployeeHired?.Invoke(employee);

	public event OnEmployeeAssignedToZoneHandler OnEmployeeAssignedToZone;
	/// <summary>
	/// Pairs an employee with a Zone. Both are references and both are cleared after dispatch.
	/// </summary>
	public delegate void OnEmployeeAssignedToZoneHandler(Employee employee, Zone zone);
	
	private class EventOnEmployeeAssignedToZone : ActionGeneric<Employee, Zone>
	{
		public override void trigger()
		{
			Instance.triggerOnEmployeeAssignedToZone(value1, value2);
			value1 = null;
			value2 = null;
		}
	}
	
	public void RaiseOnEmployeeAssignedToZone(Employee employee, Zone zone)
	{
		if (OnEmployeeAssignedToZone != null)
		{
			// The employee is stored in value1 and the zone in value2.
			ExecuteOnMainThread.add<EventOnEmployeeAssignedToZone>().set(employee, zone);
		}
	}
	private void triggerOnEmployeeAssignedToZone(Employee employee, Zone zone) => OnEmployeeAssignedToZone?.Invoke(employee, zone);

	public event OnSpecialGuestEnteredHandler OnSpecialGuestEntered;
	/// <summary>
	/// Carries a guest, but is raised separately from the ordinary park entry events.
	/// </summary>
	public delegate void OnSpecialGuestEnteredHandler(Guest guest);
	
	private class EventOnSpecialGuestEntered : ActionGeneric<Guest>
	{
		public override void trigger()
		{
			Instance.triggerOnSpecialGuestEntered(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnSpecialGuestEntered(Guest guest)
	{
		if (OnSpecialGuestEntered != null)
		{
			ExecuteOnMainThread.add<EventOnSpecialGuestEntered>().set(guest);
		}
	}
	private void triggerOnSpecialGuestEntered(Guest guest) => OnSpecialGuestEntered?.Invoke(guest);

	public event OnLoanPaidBackHandler OnLoanPaidBack;
	/// <summary>
	/// Carries the LoanPlan that was paid back.
	/// </summary>
	public delegate void OnLoanPaidBackHandler(LoanPlan loanPlan);
	
	private class EventOnLoanPaidBack : ActionGeneric<LoanPlan>
	{
		public override void trigger()
		{
			Instance.triggerOnLoanPaidBack(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnLoanPaidBack(LoanPlan loanPlan)
	{
		if (OnLoanPaidBack != null)
		{
			ExecuteOnMainThread.add<EventOnLoanPaidBack>().set(loanPlan);
		}
	}
	private void triggerOnLoanPaidBack(LoanPlan loanPlan) => OnLoanPaidBack?.Invoke(loanPlan);

	public event OnBalloonKnockedAwayHandler OnBalloonKnockedAway;
	/// <summary>
	/// Pairs a balloon with the person involved, in that order.
	/// </summary>
	public delegate void OnBalloonKnockedAwayHandler(Balloon balloon, Person person);
	
	private class EventOnBalloonKnockedAway : ActionGeneric<Balloon, Person>
	{
		public override void trigger()
		{
			Instance.triggerOnBalloonKnockedAway(value1, value2);
			// Clears both references after the handlers have run.
			value1 = null;
			value2 = null;
		}
	}
	
	public void RaiseOnBalloonKnockedAway(Balloon balloon, Person person)
	{
		if (OnBalloonKnockedAway != null)
		{
			ExecuteOnMainThread.add<EventOnBalloonKnockedAway>().set(balloon, person);
		}
	}
	private void triggerOnBalloonKnockedAway(Balloon balloon, Person person) => OnBalloonKnockedAway?.Invoke(balloon, person);

	public event OnBalloonPoppedHandler OnBalloonPopped;
	/// <summary>
	/// Carries only the popped Balloon.
	/// </summary>
	public delegate void OnBalloonPoppedHandler(Balloon balloon);
	
	private class EventOnBalloonPopped : ActionGeneric<Balloon>
	{
		public override void trigger()
		{
			Instance.triggerOnBalloonPopped(value1);
			value1 = null;
		}
	}
	
	public void RaiseOnBalloonPopped(Balloon balloon)
	{
		if (OnBalloonPopped != null)
		{
			ExecuteOnMainThread.add<EventOnBalloonPopped>().set(balloon);
		}
	}
	private void triggerOnBalloonPopped(Balloon balloon) => OnBalloonPopped?.Invoke(balloon);

	public event OnScenarioWonHandler OnScenarioWon;
	/// <summary>
	/// A no-argument notification.
	/// </summary>
	public delegate void OnScenarioWonHandler();
	
	private class EventOnScenarioWon : IQueuedAction
	{
		public void trigger()
		{
			Instance.triggerOnScenarioWon();
		}
	}
	
	public void RaiseOnScenarioWon()
	{
		if (OnScenarioWon != null)
		{
			// Queued without set, since the action carries no data.
			ExecuteOnMainThread.add<EventOnScenarioWon>();
		}
	}
	private void triggerOnScenarioWon() => OnScenarioWon?.Invoke();

	/// <summary>
	/// These two are MainThreadEvent objects rather than C# events with paired Raise methods.
	/// Subscribing and raising go through that type's own members.
	/// </summary>
	public MainThreadEvent OnGameSavingStarted = new MainThreadEvent();
	public MainThreadEvent OnLocaleChanged = new MainThreadEvent();
	
	/// <summary>
	/// Backing field for Instance. It is set on first access and reset by OnDestroy.
	/// </summary>
	private static EventManager __instance;

	/// <summary>
	/// Every nested trigger goes through this property. Reading it when no manager exists creates
	/// one as a side effect.
	/// </summary>
	public static EventManager Instance
	{
		get
		{
			// This uses UnityEngine.Object equality, so a manager that has been destroyed also
			// counts as null and is replaced.
			if (__instance == null)
			{
				// Creates a new GameObject named "EventManager" and attaches the component to it.
				// Subscriptions made on an earlier instance do not carry over.
				GameObject holder = new GameObject("EventManager");
				__instance = holder.AddComponent<EventManager>();
			}

			return __instance;
		}
	}

	/// <summary>
	/// Lets callers check for a manager without creating one. This is useful during shutdown, where
	/// reading Instance would spawn a new GameObject.
	/// </summary>
	public static bool Exists => __instance != null;

	/// <summary>
	/// Resets the static field so that the next Instance access builds a fresh manager instead of
	/// returning a destroyed one.
	/// </summary>
	private void OnDestroy()
	{
		__instance = null;
	}
}
