/*
 * Shared base for the bus drop-off events: it supplies the trigger condition, the weight of 0.75
 * and the group size, and subclasses supply the rest.
 */
using UnityEngine;

public abstract class BusDropoffEvent : SerializedRawObject, IRandomEvent
{
	public virtual bool canTrigger()
	{
		int guestCount = GameController.Instance.park.getGuestCount();
		return guestCount > 10 && guestCount < GameController.Instance.park.maxGuestCount + 100;
	}

	public virtual float triggerChance()
	{
		return 0.75f;
	}

	protected int getDropGuestCount()
	{
		int guestCount = GameController.Instance.park.getGuestCount();
		// 100 guests gives Range(10, 25), while 400 or more gives Range(20, 50); the caps of 20
		// and 50 keep large parks from getting huge groups.
		return RandomGenerator.Instance().Range(Mathf.Min(20, guestCount / 10), Mathf.Min(50, guestCount / 4));
	}

	public abstract void init();

	public abstract void stop();

	public abstract void trigger();

	public abstract bool mayStop();

	public abstract void end();

	public abstract void notifyStart();

	public abstract void tick();

	public abstract string getDebugName();
}
