/*
 * Holds a path sign's text and six per-role no-entry flags, and mirrors them onto a
 * ScrollingSignText child found in Awake. setText redraws and raises OnSignTextChanged only when
 * the string differs. Each entry setter recolours the text and raises OnSignEntryChanged.
 * eventStart pushes the stored text and colour to the display once the sign starts.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class PathTextSign : PathAttachment
{
	/// <summary>
	/// Not saved, so every instance starts at true; when false, the editor window and colour
	/// updates are skipped.
	/// </summary>
	[NonSerialized]
	public bool canChangeText = true;

	/// <summary>
	/// May be null if no child has the component; every use goes through ?. so the sign still works
	/// without it.
	/// </summary>
	protected ScrollingSignText scrollingSignText;

	public delegate void OnSignTextChangedHandler();

	public delegate void OnSignEntryChangedHandler();

	public event OnSignTextChangedHandler OnSignTextChanged;

	public event OnSignEntryChangedHandler OnSignEntryChanged;

	[Serialized]
	public string text { get; private set; }

	[Serialized]
	public bool isNoEntryForGuests { get; private set; }

	[Serialized]
	public bool isNoEntryForJanitors { get; private set; }

	[Serialized]
	public bool isNoEntryForHaulers { get; private set; }

	[Serialized]
	public bool isNoEntryForMechanics { get; private set; }

	[Serialized]
	public bool isNoEntryForSecurity { get; private set; }

	[Serialized]
	public bool isNoEntryForEntertainers { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		scrollingSignText = GetComponentInChildren<ScrollingSignText>();
	}

	public override void eventStart()
	{
		base.eventStart();
		// deserialize sets the flags directly without redrawing, so this is where loaded values
		// reach the display.
		updateSignText();
		updateSignColor();
	}

	public override int getFacingDirection()
	{
		return -1;
	}

	/// <summary>
	/// Only rewrites the text from the given flags; none of them is stored.
	/// </summary>
	public void setTextFromEntryFlags(bool isNoEntryForGuests, bool isNoEntryForJanitors, bool isNoEntryForHaulers, bool isNoEntryForMechanics, bool isNoEntryForSecurity, bool isNoEntryForEntertainers)
	{
		// Example: guests barred and only janitors barred leaves allStaffBarred false, so the text
		// becomes Staff Only between ✕ marks.
		bool allStaffBarred = isNoEntryForJanitors && isNoEntryForHaulers && isNoEntryForMechanics && isNoEntryForSecurity && isNoEntryForEntertainers;
		if (isNoEntryForGuests && allStaffBarred)
		{
			setText("✕" + I18N.GetString("No Entry") + "✕");
		}
		else if (isNoEntryForGuests)
		{
			setText("✕" + I18N.GetString("Staff Only") + "✕");
		}
		else if (allStaffBarred)
		{
			setText("✕" + I18N.GetString("Guests Only") + "✕");
		}
		else
		{
			setText("✕" + I18N.GetString("Restricted Area") + "✕");
		}
	}

	public void setText(string text)
	{
		// Equal strings skip the redraw and the event.
		if (this.text != text)
		{
			this.text = text;
			updateSignText();
			this.OnSignTextChanged?.Invoke();
		}
	}

	public void setTextColor(Color color)
	{
		scrollingSignText?.setTextColor(color);
	}

	public override void onBuild(AbstractCommand builtByCommand)
	{
		base.onBuild(builtByCommand);
		// Only for a fresh build, not a load, and only when the command is null or isOwnCommand,
		// so the editor opens for whoever built the sign.
		if (!isDeserialized && (builtByCommand == null || builtByCommand.isOwnCommand))
		{
			onOpenInfoWindow();
		}
	}

	public override bool onOpenInfoWindow()
	{
		// A locked sign has no editor; on a Queue path the queue's own window opens instead,
		// otherwise false reports that nothing opened.
		if (!canChangeText)
		{
			if (path is Queue)
			{
				return path.onOpenInfoWindow();
			}
			return false;
		}
		PathTextSignInfoWindow pathTextSignInfoWindow = UIWindowsController.Instance.spawnWindowFromPrefab<PathTextSignInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.pathTextSignInfoWindowGO, this);
		pathTextSignInfoWindow.setObject(this);
		return true;
	}

	private void updateSignText()
	{
		scrollingSignText?.setText(text);
	}

	public void updateSignColor(bool isNoEntryForGuests, bool isNoEntryForJanitors, bool isNoEntryForHaulers, bool isNoEntryForMechanics, bool isNoEntryForSecurity, bool isNoEntryForEntertainers)
	{
		if (canChangeText)
		{
			// Any one barred role makes the text red, all six open makes it white.
			if (isNoEntryForGuests || isNoEntryForJanitors || isNoEntryForHaulers || isNoEntryForMechanics || isNoEntryForSecurity || isNoEntryForEntertainers)
			{
				setTextColor(Color.red);
			}
			else
			{
				setTextColor(Color.white);
			}
		}
	}

	private void updateSignColor()
	{
		updateSignColor(isNoEntryForGuests, isNoEntryForJanitors, isNoEntryForHaulers, isNoEntryForMechanics, isNoEntryForSecurity, isNoEntryForEntertainers);
	}

	public void setIsNoEntryForGuests(bool isNoEntryForGuests)
	{
		// No equality check: the recolour and OnSignEntryChanged run on every call, here and in
		// each setter below.
		this.isNoEntryForGuests = isNoEntryForGuests;
		updateSignColor();
		this.OnSignEntryChanged?.Invoke();
	}

	public void setIsNoEntryForJanitors(bool noEntry)
	{
		isNoEntryForJanitors = noEntry;
		updateSignColor();
		this.OnSignEntryChanged?.Invoke();
	}

	public void setIsNoEntryForHaulers(bool noEntry)
	{
		isNoEntryForHaulers = noEntry;
		updateSignColor();
		this.OnSignEntryChanged?.Invoke();
	}

	public void setIsNoEntryForMechanics(bool noEntry)
	{
		isNoEntryForMechanics = noEntry;
		updateSignColor();
		this.OnSignEntryChanged?.Invoke();
	}

	public void setIsNoEntryForSecurity(bool noEntry)
	{
		isNoEntryForSecurity = noEntry;
		updateSignColor();
		this.OnSignEntryChanged?.Invoke();
	}

	public void setIsNoEntryForEntertainers(bool noEntry)
	{
		isNoEntryForEntertainers = noEntry;
		updateSignColor();
		this.OnSignEntryChanged?.Invoke();
	}

	public override bool isVandalizable()
	{
		return false;
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		// Saves with header version below 23 hold one isNoEntryForEmployees flag, copied to all
		// five staff flags; isNoEntryForGuests is not touched here.
		if (context.header.savegameVersion < 23 && values.ContainsKey("isNoEntryForEmployees"))
		{
			bool noEntryForEmployees = (bool)values["isNoEntryForEmployees"];
			isNoEntryForJanitors = noEntryForEmployees;
			isNoEntryForHaulers = noEntryForEmployees;
			isNoEntryForMechanics = noEntryForEmployees;
			isNoEntryForSecurity = noEntryForEmployees;
			isNoEntryForEntertainers = noEntryForEmployees;
		}
	}
}
