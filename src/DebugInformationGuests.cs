/*
 * Shows one of three guest statistics, picked in a selection grid and recomputed on every GUI
 * pass. The intensity view counts guests accepting each intensity step. The time view ranks guests
 * by how long ago they last left an attraction. The item view lists inventory item counts as
 * buttons that open the info window of a random guest holding the item; those counts are cached in
 * a sorted dictionary and rebuilt about once a second during a Layout event.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugInformationGuests : DebugWindow
{
	private string[] debuggers = new string[] { "Intensity distribution", "Longest time since ride", "guests with item" };

	private int selectedDebugger = 0;
	
	protected override void drawUI()
	{
		GUILayout.BeginVertical();

		selectedDebugger = GUILayout.SelectionGrid(selectedDebugger, debuggers, debuggers.Length);
		GUILayout.Label(debuggers[selectedDebugger]);

		switch (selectedDebugger)
		{
			case 0:
				debuggerIntensityDistribution();
				break;
			case 1:
				debuggerLongestTimeSinceRide();
				break;
			case 2:
				debuggerInventoryFilter();
				break;
		}

		GUILayout.EndVertical();
	}

	private void debuggerIntensityDistribution()
	{
		// Eleven buckets for intensities 0.0 to 1.0 in steps of 0.1; a guest counts in every
		// bucket inside its range, so total counts bucket hits, not guests.
		int[] boxes = new int[11];

		var guests = gameController.park.getGuests();

		int total = 0;

		for (int i = 0; i < boxes.Length; i++)
		{
			float intensity = i / 10f;
			for (int j = 0; j < guests.Count; j++)
			{
				if (guests[j].MinIntensity <= intensity && guests[j].MaxIntensity >= intensity)
				{
					boxes[i]++;
					total++;
				}
			}
		}

		for (int i = 0; i < boxes.Length; i++)
		{
			// Bar width is the bucket's share of all hits scaled to 1000 pixels, e.g. 50 of 200
			// hits gives 250.
			GUILayout.Box((i / 10f) + ": " + boxes[i], GUILayout.Width((boxes[i]/(float)total)*1000));
		}
	}

	private void debuggerLongestTimeSinceRide()
	{
		List<LastExperience> lastExperiences = new List<LastExperience>();

		var guests = gameController.park.getGuests();

		foreach (Guest guest in guests)
		{
			var experiences = guest.experienceLog.getExperiences();

			// A guest with no LeftAttractionExperience falls back to its whole time in the park.
			int timeSinceLastExperience = guest.getTimeSpentInPark();

			// Scanning backwards makes the most recent departure win.
			for (int i = experiences.Count - 1; i >= 0; --i)
			{
				if (experiences[i] is LeftAttractionExperience)
				{
					timeSinceLastExperience = ParkInfo.ParkTime - experiences[i].timeStamp;
					break;
				}
			}

			LastExperience last = new LastExperience();
			last.guest = guest;
			last.timeSince = timeSinceLastExperience;

			lastExperiences.Add(last);
		}

		// Descending order puts the longest wait first.
		lastExperiences.Sort(
				delegate(LastExperience x, LastExperience y)
				{
					return y.timeSince.CompareTo(x.timeSince);
				}
			);

		GUILayout.BeginVertical(GUILayout.Width(40));

		foreach (var lastExp in lastExperiences)
		{
			if (GUILayout.Button(TextUtility.formatTime(lastExp.timeSince) + " - " + lastExp.guest.getName()))
			{
				lastExp.guest.onOpenInfoWindow();
			}
		}

		GUILayout.EndVertical();
	}

	/// <summary>
	/// Pairs a guest with its wait, in ParkInfo.ParkTime units, so the list can be sorted.
	/// </summary>
	private struct LastExperience
	{
		public Guest guest;
		public int timeSince;
	}

	private void debuggerInventoryFilter()
	{
		GUILayout.Label("TOTAL GUESTS: " + gameController.park.getGuests().Count);
		foreach (var item in guestItemCounts.Keys)
		{
			if (GUILayout.Button(item + ":" + guestItemCounts[item]))
			{
				focusRandomGuestWithItem(item);
			}
		}

		if (guestItemCounts.Count == 0)
		{
			GUILayout.Label("No items in any inventory");
		}

		nextGuestItemCountsUpdate -= Time.unscaledDeltaTime;
		// Rebuilding only in the Layout pass keeps the set of buttons the same between Layout and
		// Repaint of one frame.
		if (nextGuestItemCountsUpdate <= 0 && Event.current.type == EventType.Layout)
		{
			guestItemCounts.Clear();

			foreach (var guest in gameController.park.getGuests())
			{
				foreach (Item item in ScriptableSingleton<AssetManager>.Instance.getItemObjects())
				{
					// Park tickets are left out here and counted once per guest under ParkTicket,
					// so that entry equals the number of guests.
					if (!(item is ParkTicket) && guest.isPrefabInInventory(item.getReferenceName()))
					{
						if (!guestItemCounts.ContainsKey(item.getReferenceName()))
						{
							guestItemCounts[item.getReferenceName()] = 0;
						}
						guestItemCounts[item.getReferenceName()] ++;
					}
				}

				if (!guestItemCounts.ContainsKey("ParkTicket"))
				{
					guestItemCounts["ParkTicket"] = 0;
				}
				guestItemCounts["ParkTicket"] ++;
			}

			// Adding the interval to the zero or negative remainder carries any overshoot, e.g.
			// -0.1 becomes 0.9.
			nextGuestItemCountsUpdate = nextGuestItemCountsUpdateTime + nextGuestItemCountsUpdate;
		}
	}

	private System.Collections.Generic.SortedDictionary<string, int> guestItemCounts = new System.Collections.Generic.SortedDictionary<string, int>();

	private const float nextGuestItemCountsUpdateTime = 1f;
	private float nextGuestItemCountsUpdate = 0f;

	private void focusRandomGuestWithItem(string itemName)
	{
		List<Guest> guests = new List<Guest>();

		var guestsInCollection = gameController.park.getGuests();

		foreach (var guest in guestsInCollection)
		{
			if (guest.isPrefabInInventory(itemName))
			{
				guests.Add(guest);
			}
		}

		if (guests.Count == 0)
		{
			Debug.Log("No guest with item: "+itemName);
			return;
		}

		// The integer Random.Range excludes its upper bound, so the pick is always a valid index.
		guests[UnityEngine.Random.Range(0, guests.Count)].onOpenInfoWindow();
	}

	public override string getName()
	{
		return "Guests Info";
	}

	protected override float getWidth()
	{
		return 500;
	}

}
