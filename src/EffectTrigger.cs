/*
 * Decides when an effect box fires. The factory turns each settings trigger type into a trigger
 * object; MANUAL gives none. readSettings and writeSettings copy each trigger's own fields to and
 * from EffectBoxSettings. register subscribes a trigger to game events, unregister detaches it,
 * and the registered flag records which state it is in; when its condition is met the trigger
 * raises onTrigger. Element-based triggers keep a list of scene objects and drop any listed object
 * that is killed, while countdown triggers move forward only when triggerFixedUpdate is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractEffectTrigger
{
	protected bool registered { get; private set; }

	public static AbstractEffectTrigger factory(EffectBoxSettings.TriggerType triggerType)
	{
		switch (triggerType)
		{
			case EffectBoxSettings.TriggerType.MANUAL:
				// Manual boxes have no trigger object, so callers get null here;
				// createFromSettings then skips readSettings.
				return null;
			case EffectBoxSettings.TriggerType.TRACK_SEGMENT:
				return new TrackSegmentTrigger();
			case EffectBoxSettings.TriggerType.NIGHT_CHANGE:
				return new NightChangeTrigger();
			case EffectBoxSettings.TriggerType.TIME_INTERVAL:
				return new TimeIntervalTrigger();
			case EffectBoxSettings.TriggerType.PATH_SEGMENT:
				return new PathTrigger();
			case EffectBoxSettings.TriggerType.ATTRACTION:
				return new AttractionTrigger();
			default:
				// Any trigger type without a case here throws, so a new enum value needs a case as
				// well.
				throw new Exception("Unhandled trigger type '" + triggerType + "'");
		}
	}
		
	public static AbstractEffectTrigger createFromSettings(EffectBoxSettings settings)
	{
		AbstractEffectTrigger trigger = factory(settings.triggerType);
		trigger?.readSettings(settings);
		return trigger;
	}

	/// <summary>
	/// Every override shown calls base first, so registered is already true while it attaches its
	/// own handlers.
	/// </summary>
	public virtual void register()
	{
		this.registered = true;
	}

	public virtual void unregister()
	{
		this.registered = false;
	}

	public virtual bool requiresUserInput => false;
	public abstract EffectBoxSettings.TriggerType triggerType { get; }

	public virtual void readSettings(EffectBoxSettings settings) { }

	/// <summary>
	/// Clears all trigger fields before recording the type; overrides call this first and then
	/// write their own field, since clearing afterwards would wipe it.
	/// </summary>
	public virtual void writeSettings(EffectBoxSettings settings)
	{
		settings.clearTriggerSettings();
		settings.triggerType = this.triggerType;
	}
		
	public interface ITriggerFixedUpdate
	{
		void triggerFixedUpdate(float deltaTime);
	}

	public delegate void OnTrigger();
	public delegate void OnKill();
	public event OnTrigger onTrigger;
	public event OnKill onKill;

	protected void trigger()
	{
		this.onTrigger?.Invoke();
	}
	protected void kill()
	{
		this.onKill?.Invoke();
	}
		
	public virtual void addVisualization(EffectBox effectBox, ConnectionsVisualization visualization) { }
}




public abstract class AbstractElementEffectTrigger<T> : AbstractEffectTrigger where T : SerializedMonoBehaviour
{
	public delegate void OnElementAddedHandler(T element);
	public event OnElementAddedHandler onElementAdded;

	public delegate void OnElementRemovedHandler(T element);
	public event OnElementRemovedHandler onElementRemoved;

	/// <summary>
	/// Null until set by the list constructor, readSettings or the first addElement, so every loop
	/// over it checks for null first.
	/// </summary>
	protected List<T> elements;

	public AbstractElementEffectTrigger() { }

	public AbstractElementEffectTrigger(List<T> elements)
	{
		this.elements = elements;
	}

	/// <summary>
	/// Duplicates are skipped without raising onElementAdded; handlers for the new element are
	/// attached only by the next register call.
	/// </summary>
	public void addElement(T element)
	{
		if (this.elements == null)
		{
			this.elements = new List<T>();
		}

		if (!this.elements.Contains(element))
		{
			this.elements.Add(element);
			this.onElementAdded?.Invoke(element);
		}
	}

	public void removeElement(T element)
	{
		if (this.elements != null)
		{
			// Handlers are attached per listed element, so a registered trigger unregisters over
			// the full list, removes the element, then re-registers over the rest; the removed
			// element is left with no handler pointing back here.
			bool wasRegistered = this.registered;
			if (wasRegistered)
			{
				this.unregister();
			}
			this.elements.Remove(element);
			if (wasRegistered)
			{
				this.register();
			}
		}
		// Raised even when the list is null or the element was not in it.
		this.onElementRemoved?.Invoke(element);
	}
		
	/// <summary>
	/// Hooked to each element's OnKilled in register, so a killed element takes itself out of the
	/// list.
	/// </summary>
	private void onKilledElement(SerializedMonoBehaviour element)
	{
		if (element != null)
		{
			this.removeElement(element as T);
		}
	}

	public override void register()
	{
		base.register();
		if (this.elements != null)
		{
			foreach (var element in this.elements)
			{
				element.OnKilled += this.onKilledElement;
			}
		}
	}

	public override void unregister()
	{
		base.unregister();
		if (this.elements != null)
		{
			foreach (var element in this.elements)
			{
				element.OnKilled -= this.onKilledElement;
			}
		}
	}
}




public class AttractionTrigger : AbstractElementEffectTrigger<Attraction>
{
	public AttractionTrigger() { }

	public AttractionTrigger(List<Attraction> attractions)
		: base(attractions)
	{
	}

	public override bool requiresUserInput => true;

	public override EffectBoxSettings.TriggerType triggerType => EffectBoxSettings.TriggerType.ATTRACTION;

	/// <summary>
	/// Unregisters first so handlers on the old list are detached before the list is replaced; the
	/// trigger stays unregistered afterwards, so register must run again to listen to the new
	/// attractions.
	/// </summary>
	public override void readSettings(EffectBoxSettings settings)
	{
		this.unregister();
		base.readSettings(settings);
		this.elements = settings.attractions;
	}

	public override void writeSettings(EffectBoxSettings settings)
	{
		base.writeSettings(settings);
		settings.attractions = this.elements;
	}

	public override void register()
	{
		base.register();

		if (this.elements != null)
		{
			foreach (var attraction in this.elements)
			{
				attraction.OnStartRideCycle += this.onStartRideCycle;
			}
		}
	}

	public override void unregister()
	{
		base.unregister();

		if (this.elements != null)
		{
			foreach (var attraction in this.elements)
			{
				attraction.OnStartRideCycle -= this.onStartRideCycle;
			}
		}
	}

	private void onStartRideCycle()
	{
		this.trigger();
	}

	public override void addVisualization(EffectBox effectBox, ConnectionsVisualization visualization)
	{
		base.addVisualization(effectBox, visualization);
		
		if (this.elements != null)
		{
			foreach (var attraction in this.elements)
			{
				visualization.addConnection(effectBox.transform.position, attraction.getCameraFocusPoint());
			}
		}
	}
}




public class NightChangeTrigger : AbstractEffectTrigger, AbstractEffectTrigger.ITriggerFixedUpdate
{
	/// <summary>
	/// Countdown length loaded when night mode turns on; the trigger fires once the summed
	/// deltaTime reaches it.
	/// </summary>
	private static float delaySeconds = 10f;

	/// <summary>
	/// Zero or below means no countdown is running.
	/// </summary>
	private float delay = -1f;

	public override EffectBoxSettings.TriggerType triggerType => EffectBoxSettings.TriggerType.NIGHT_CHANGE;

	public override void register()
	{
		base.register();
		EventManager.Instance.OnNightModeChanged += this.onNightModeChanged;
	}

	public override void unregister()
	{
		base.unregister();
		EventManager.Instance.OnNightModeChanged -= this.onNightModeChanged;
	}

	private void onNightModeChanged(bool nightMode)
	{
		// Only the switch into night starts a countdown, and a running one is not restarted;
		// switching back to day does not cancel it.
		if (nightMode && this.delay <= 0)
		{
			this.delay = NightChangeTrigger.delaySeconds;
		}
	}

	public void triggerFixedUpdate(float deltaTime)
	{
		// Example: a delay of 10 with steps of 0.02 reaches zero around the 500th call and fires
		// once; delay then stays at or below zero until night mode turns on again.
		if (this.delay > 0)
		{
			this.delay -= deltaTime;
			if (this.delay <= 0)
			{
				this.trigger();
			}
		}
	}
}




public class PathTrigger : AbstractElementEffectTrigger<Path>
{
	/// <summary>
	/// Last PeopleOnBlock count seen for each path, used to tell people arriving from people
	/// leaving.
	/// </summary>
	private Dictionary<Path, int> previousPeople = new Dictionary<Path, int>();

	public PathTrigger() { }
		
	public PathTrigger(List<Path> paths) : base(paths) { }

	public override bool requiresUserInput => true;

	public override EffectBoxSettings.TriggerType triggerType => EffectBoxSettings.TriggerType.PATH_SEGMENT;

	public override void readSettings(EffectBoxSettings settings)
	{
		this.unregister();
		base.readSettings(settings);
		this.elements = settings.paths;
	}

	public override void writeSettings(EffectBoxSettings settings)
	{
		base.writeSettings(settings);
		settings.paths = this.elements;
	}

	public override void register()
	{
		base.register();

		if (this.elements != null)
		{
			foreach (var path in this.elements)
			{
				path.OnPeopleOnBlockChanged.mainThreadEvent += this.onPeopleOnBlockChanged;
			}
		}
	}

	public override void unregister()
	{
		base.unregister();

		if (this.elements != null)
		{
			foreach (var path in this.elements)
			{
				path.OnPeopleOnBlockChanged.mainThreadEvent -= this.onPeopleOnBlockChanged;
			}
		}
	}

	private void onPeopleOnBlockChanged(Block block)
	{
		var path = block as Path;

		if (!this.previousPeople.TryGetValue(path, out int previousCount))
		{
			previousCount = 0;
		}

		// Only an increase fires: 2 to 3 people triggers, 3 to 2 does not, and a path's first
		// report of 1 triggers because an unseen path counts as 0.
		if (path.PeopleOnBlock > previousCount)
		{
			this.trigger();
		}

		previousPeople[path] = path.PeopleOnBlock;
	}

	public override void addVisualization(EffectBox effectBox, ConnectionsVisualization visualization)
	{
		base.addVisualization(effectBox, visualization);
		
		if (this.elements != null)
		{
			foreach (var path in this.elements)
			{
				visualization.addConnection(effectBox.transform.position, path.transform.position);
			}
		}
	}
}




public class TimeIntervalTrigger : AbstractEffectTrigger, AbstractEffectTrigger.ITriggerFixedUpdate
{
	public const float minimumIntervalMinutes = 0.016f;
	/// <summary>
	/// The same 60 multiplies intervalMinutes to give the timeout that deltaTime counts down.
	/// </summary>
	public const float maximumIntervalMinutes = 60f;

	private const float defaultIntervalMinutes = 5f;
	private float intervalMinutes;
	/// <summary>
	/// Remaining time; zero or below means it is reloaded on the next triggerFixedUpdate.
	/// </summary>
	private float timeout;

	public TimeIntervalTrigger()
	{
		this.intervalMinutes = defaultIntervalMinutes;
	}

	public override EffectBoxSettings.TriggerType triggerType => EffectBoxSettings.TriggerType.TIME_INTERVAL;

	public void setIntervalMinutes(float intervalMinutes)
	{
		this.intervalMinutes = intervalMinutes;
		// Caps a running countdown at the new interval but keeps a shorter one. Example: 4 minutes
		// gives a cap of 240, so a timeout of 290 drops to 240 while 100 stays.
		if (this.timeout > intervalMinutes * TimeIntervalTrigger.maximumIntervalMinutes)
		{
			this.timeout = intervalMinutes * TimeIntervalTrigger.maximumIntervalMinutes;
		}
	}

	public override void readSettings(EffectBoxSettings settings)
	{
		base.readSettings(settings);
		this.intervalMinutes = settings.intervalMinutes;
	}

	public override void writeSettings(EffectBoxSettings settings)
	{
		base.writeSettings(settings);
		settings.intervalMinutes = this.intervalMinutes;
	}

	public void triggerFixedUpdate(float deltaTime)
	{
		// Reloading at the start of a call means the cycle after a firing begins on the following
		// call. Example: 5 minutes loads 300, and the trigger fires once deltaTime has brought
		// that to zero or below.
		if (this.timeout <= 0)
		{
			this.timeout = this.intervalMinutes * TimeIntervalTrigger.maximumIntervalMinutes;
		}
		this.timeout -= deltaTime;
		if (this.timeout <= 0)
		{
			this.trigger();
		}
	}
}




public class TrackSegmentTrigger : AbstractElementEffectTrigger<TrackSegment4>
{
	public TrackSegmentTrigger() { }

	public TrackSegmentTrigger(List<TrackSegment4> trackSegments) : base(trackSegments) { }

	public override void readSettings(EffectBoxSettings settings)
	{
		this.unregister();
		base.readSettings(settings);
		this.elements = settings.trackSegments;
	}

	public override void writeSettings(EffectBoxSettings settings)
	{
		base.writeSettings(settings);
		settings.trackSegments = this.elements;
	}

	public override bool requiresUserInput => true;

	public override EffectBoxSettings.TriggerType triggerType => EffectBoxSettings.TriggerType.TRACK_SEGMENT;

	public override void register()
	{
		base.register();

		if (this.elements != null)
		{
			foreach (var trackSegment in this.elements)
			{
				trackSegment.OnCarEnters += this.onCarEnters;
			}
		}
	}

	public override void unregister()
	{
		base.unregister();

		if (this.elements != null)
		{
			foreach (var trackSegment in this.elements)
			{
				trackSegment.OnCarEnters -= this.onCarEnters;
			}
		}
	}

	private void onCarEnters(Train train, int carNumber)
	{
		// Fires for a single car of each passing train: car 0 normally, or the last car when the
		// train is reversed, so a reversed four-car train fires on car 3 only.
		if ((!train.isReversed && carNumber == 0) || (train.isReversed && carNumber == train.cars.Count - 1))
		{
			this.trigger();
		}
	}

	public override void addVisualization(EffectBox effectBox, ConnectionsVisualization visualization)
	{
		base.addVisualization(effectBox, visualization);
		
		if (this.elements != null)
		{
			foreach (var trackSegment in this.elements)
			{
				visualization.addConnection(effectBox.transform.position, trackSegment.getPoint(0));
			}
		}
	}
}
