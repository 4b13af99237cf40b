/*
 * A single scene object that owns every registered PaymentProcessor. It ticks each processor on
 * fixed update and pays them on week or month events, according to shouldPayWeekly.
 */
using System.Collections.Generic;
using UnityEngine;

public class PaymentProcessorManager : MonoBehaviour, IFixedUpdateEvent, IEventedObject
{
	private static PaymentProcessorManager __instance;
	/// <summary>
	/// The instance is created on first access, together with its own GameObject.
	/// </summary>
	public static PaymentProcessorManager Instance
	{
		get
		{
			if (__instance == null)
			{
				var gameObject = new GameObject("PaymentProcessorManager");
				__instance = gameObject.AddComponent<PaymentProcessorManager>();
			}

			return __instance;
		}
	}

	/// <summary>
	/// The list is keyed by processor ID, so iteration always follows ascending ID order.
	/// SortedList.Add throws when an ID is registered twice.
	/// </summary>
	SortedList<uint, PaymentProcessor> processors = new SortedList<uint, PaymentProcessor>();

	#region IEventedObject

	public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode
	{
		get;
		set;
	}

	#endregion

	void Awake()
	{
		ObjectEventManager.add(this);

		EventManager.Instance.OnWeekChanged += OnWeekChanged;
		EventManager.Instance.OnMonthChanged += OnMonthChanged;
	}

	void OnDestroy()
	{
		__instance = null;

		// When the game is quitting, the handlers are not removed from EventManager.
		if (GameController.Instance == null || GameController.Instance.isQuittingGame)
		{
			return;
		}

		EventManager.Instance.OnWeekChanged -= OnWeekChanged;
		EventManager.Instance.OnMonthChanged -= OnMonthChanged;
	}

	public IList<PaymentProcessor> getProcessors()
	{
		return processors.Values;
	}

	/// <summary>
	/// The hash combines each ID and debt in ascending ID order, so two instances holding the same
	/// processors and debts produce the same value.
	/// </summary>
	public int calculateHashCode()
	{
		int hash = 0;

		foreach (var pair in processors)
		{
			hash = hash * 397 ^ pair.Key.GetHashCode();
			hash = hash * 397 ^ pair.Value.getAccumulatedDebt().GetHashCode();
		}

		return hash;
	}

	/// <summary>
	/// Weekly processors are paid here, and OnMonthChanged pays the rest, so each processor is paid
	/// by exactly one of the two handlers.
	/// </summary>
	void OnWeekChanged(int newWeek)
	{
		foreach (var processor in processors.Values)
		{
			if (processor.shouldPayWeekly())
			{
				processor.pay();
			}
		}
	}

	void OnMonthChanged()
	{
		foreach (var processor in processors.Values)
		{
			if (!processor.shouldPayWeekly())
			{
				processor.pay();
			}
		}
	}

	/// <summary>
	/// The ID must already be assigned, which PaymentProcessor.initialize does before calling this.
	/// </summary>
	public void register(PaymentProcessor processor)
	{
		processors.Add(processor.paymentProcessorID, processor);
	}

	public void unregister(PaymentProcessor processor)
	{
		processors.Remove(processor.paymentProcessorID);
	}

	public void eventFixedUpdate()
	{
		foreach (var processor in processors.Values)
		{
			processor.tick();
		}
	}
}
