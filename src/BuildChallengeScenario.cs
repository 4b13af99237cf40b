/*
 * Holds the serialized limits of a build-challenge scenario and checks the current park against
 * them before submission. Each requirement method returns true at once when its limit is zero,
 * negative or switched off. Otherwise it scans the game's serialized objects (for scenery) or the
 * park's attractions (for rides), and the ride checks succeed on the first matching ride. The text
 * methods build the localized message for each ride requirement. canSubmit runs the checks in a
 * fixed order and returns only the first failure's message, so a player sees one problem at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal class BuildChallengeScenario : Scenario
{
	[Serialized] public string buildChallengeName;

	/// <summary>
	/// The budget check in canSubmit runs only when this flag is set; sceneryBudgetLimit is ignored
	/// otherwise.
	/// </summary>
	[Serialized] public bool hasSceneryBudgetLimit;

	[Serialized] public int sceneryBudgetLimit;

	/// <summary>
	/// Zero switches the theme check off; otherwise this many non-Generic themes may be used
	/// alongside Generic.
	/// </summary>
	[Serialized] public int sceneryThemeCountLimit;

	/// <summary>
	/// Counted in units that the drop check divides and the text multiplies by three, so one unit
	/// is three distance units.
	/// </summary>
	[Serialized] public int rideMinDropHeight;

	[Serialized] public float rideMinIntensity;

	/// <summary>
	/// Only enforced together with rideMinIntensity; if the minimum is zero or below, the whole
	/// intensity check passes regardless of this value.
	/// </summary>
	[Serialized] public float rideMaxIntensity;

	[Serialized] public float rideMinSpeed;

	[Serialized] public float rideMinLength;

	[Serialized] public int rideMinInversionsCount;
	
	[Serialized] public int synchronizedRidesCount;

	[Serialized] public bool isFlatRideBuildChallenge;

	/// <summary>
	/// Sums getRealPrice over every Deco that is not a preview, so the object currently being
	/// placed does not count against the budget.
	/// </summary>
	public float calculateUsedSceneryBudget()
	{
		var usedBudget = 0f;
		foreach (var serializedObject in GameController.Instance.getSerializedObjects())
		{
			if (serializedObject is not Deco || ((Deco)serializedObject).isPreview)
			{
				continue;
			}

			usedBudget += ((Deco)serializedObject).getRealPrice();
		}

		return usedBudget;
	}

	public bool getThemeCountRequirementFulfilled(out string statusMessage)
	{
		if (sceneryThemeCountLimit == 0)
		{
			statusMessage = string.Empty;
			return true;
		}

		var usedThemeTags = new HashSet<string>();
		foreach (var serializedObject in GameController.Instance.getSerializedObjects())
		{
			if (serializedObject is not Deco || ((Deco)serializedObject).isPreview)
			{
				continue;
			}

			var deco = (Deco)serializedObject;
			// Generic scenery never counts. Tags with no matching theme asset still count toward
			// the limit but are left out of the listed names.
			if (deco.themeTag != "Generic")
			{
				usedThemeTags.Add(deco.themeTag);
			}
		}

		var usedThemeNames = I18N.GetString("None");
		if (usedThemeTags.Count != 0)
		{
			var themeNames = new List<string>();
			foreach (var key in usedThemeTags)
			{
				var theme = ScriptableSingleton<AssetManager>.Instance.getTheme(key);
				if (theme != null)
				{
					themeNames.Add(I18N.GetString(theme.displayName));
				}
			}

			usedThemeNames = string.Join(", ", themeNames);
		}

		// The message is filled in even when the check passes. Example: a limit of 1 with Pirate
		// and Western tags in use gives a count of 2 > 1, so this returns false.
		statusMessage = I18N.GetString("You can only use scenery from the Generic theme and {0} more theme.\nCurrently used: {1}", sceneryThemeCountLimit, usedThemeNames);
		return usedThemeTags.Count <= sceneryThemeCountLimit;
	}

	public bool getRideMinDropHeightRequirementFulfilled()
	{
		if (rideMinDropHeight <= 0)
		{
			return true;
		}

		foreach (var attraction in GameController.Instance.park.getAttractions())
		{
			// biggestDrop is divided by three to get units, with 0.1 slack. Example: a limit of 10
			// passes with a drop of 29.7, since 29.7 / 3 - 10 = -0.1.
			if (!(attraction is TrackedRide) || !(((TrackedRide)attraction).statsForUI.biggestDrop * (1f / 3f) - rideMinDropHeight >= -0.1f))
			{
				continue;
			}

			return true;
		}

		return false;
	}

	public bool getRideIntensityRequirementFulfilled()
	{
		if (rideMinIntensity <= 0f)
		{
			return true;
		}

		foreach (var attraction in GameController.Instance.park.getAttractions())
		{
			if (!(attraction is TrackedRide))
			{
				continue;
			}

			// Passes when the rating lies in the inclusive range [min, max], widened by 0.001 on
			// each side to absorb float rounding.
			var minDifference = ((TrackedRide)attraction).getIntensityRatingForUI() - rideMinIntensity;
			var maxDifference = ((TrackedRide)attraction).getIntensityRatingForUI() - rideMaxIntensity;
			if (minDifference >= -0.001f && maxDifference <= 0.001f)
			{
				return true;
			}
		}

		return false;
	}

	public bool getRideMinSpeedRequirementFulfilled()
	{
		if (rideMinSpeed <= 0f)
		{
			return true;
		}

		foreach (var attraction in GameController.Instance.park.getAttractions())
		{
			// A small negative slack lets a ride just under the target speed still count.
			if (!(attraction is TrackedRide) || !(((TrackedRide)attraction).statsForUI.maxVelocity - rideMinSpeed >= -0.1388889f))
			{
				continue;
			}

			return true;
		}

		return false;
	}

	public bool getRideMinLengthRequirementFulfilled()
	{
		if (rideMinLength <= 0f)
		{
			return true;
		}

		foreach (var attraction in GameController.Instance.park.getAttractions())
		{
			// Up to 0.5 below the required length still passes.
			if (!(attraction is TrackedRide) || !(((TrackedRide)attraction).statsForUI.rideLengthDistance - rideMinLength >= -0.5f))
			{
				continue;
			}

			return true;
		}

		return false;
	}

	public bool getRideMinInversionsCountRequirementFulfilled()
	{
		if (rideMinInversionsCount <= 0)
		{
			return true;
		}

		foreach (var attraction in GameController.Instance.park.getAttractions())
		{
			// Inversions are whole numbers, so no slack is applied.
			if (!(attraction is TrackedRide) || !(((TrackedRide)attraction).statsForUI.inversions >= rideMinInversionsCount))
			{
				continue;
			}

			return true;
		}

		return false;
	}

	public bool getSynchronizedRidesCountFulfilled()
	{
		if (synchronizedRidesCount <= 0)
		{
			return true;
		}

		var syncedRideCount = 0;
		foreach (var attraction in GameController.Instance.park.getAttractions())
		{
			if (attraction is not TrackedRide trackedRide)
			{
				continue;
			}

			var isSynchronized = false;
			// A ride counts once, however many of its stations are synchronized. Both loops stop
			// at the first station linked to a different attraction.
			foreach (var stationController in trackedRide.getStationControllers())
			{
				foreach (var synchronizedStation in stationController.getSynchronizedStations())
				{
					// A station synchronized only with another station of the same ride does not
					// make the ride count.
					if (synchronizedStation.getAttraction() == attraction)
					{
						continue;
					}

					isSynchronized = true;
					break;
				}

				if (isSynchronized)
				{
					break;
				}
			}

			if (isSynchronized)
			{
				syncedRideCount++;
			}
		}

		return syncedRideCount >= synchronizedRidesCount;
	}

	public bool getFlatRideBuildChallengeFulfilled()
	{
		if (!isFlatRideBuildChallenge)
		{
			return true;
		}

		var flatRideCount = 0;
		foreach (var attraction in GameController.Instance.park.getAttractions())
		{
			if (attraction is FlatRide)
			{
				flatRideCount++;
			}
		}

		// Exactly one flat ride is required, so zero or two or more fail.
		return flatRideCount == 1;
	}

	public string getRideMinDropHeightRequirementText()
	{
		// Shows the height both as a distance (units times three) and as raw units, matching the
		// divide-by-three check above.
		return I18N.GetString("There needs to be a ride with a biggest drop height of at least {0} ({1} units)", TextUtility.formatDistance((float)rideMinDropHeight * 3f), rideMinDropHeight);
	}

	public string getRideIntensityRequirementText()
	{
		return I18N.GetString("There needs to be a ride with an intensity between {0} and {1}", TextUtility.formatIntensityRating(rideMinIntensity, false), TextUtility.formatIntensityRating(rideMaxIntensity, false));
	}

	public string getRideMinSpeedRequirementText()
	{
		return I18N.GetString("There needs to be a ride that reaches a speed of at least {0}", TextUtility.formatVelocity(rideMinSpeed, 2));
	}

	public string getRideMinLengthRequirementText()
	{
		return I18N.GetString("There needs to be a ride with a length of at least {0}", TextUtility.formatDistance(rideMinLength));
	}

	public string getRideMinInversionsCountRequirementText()
	{
		return I18N.GetPluralString("There needs to be a ride with at least {0} inversion", "There needs to be a ride with at least {0} inversions", rideMinInversionsCount);
	}

	public string getFlatRideBuildChallengeRequirementText()
	{
		return I18N.GetString("There needs to be one flat ride");
	}

	public string getSynchronizedRidesRequirementText()
	{
		return I18N.GetPluralString("There needs to be at least {0} synchronized ride", "There need to be at least {0} synchronized rides", synchronizedRidesCount);
	}

	public bool canSubmit(out string errorMessage)
	{
		errorMessage = "";
		// The comparison is strict, so scenery costing exactly the limit is accepted.
		if (hasSceneryBudgetLimit && calculateUsedSceneryBudget() > (float)sceneryBudgetLimit)
		{
			errorMessage = I18N.GetString("You're above the scenery budget limit! Remove some scenery.");
			return false;
		}

		// Each remaining check is run only when its limit is set, and the first failing one
		// supplies the error message.
		if (sceneryThemeCountLimit != 0)
		{
			string statusMessage = null;
			if (!getThemeCountRequirementFulfilled(out statusMessage))
			{
				errorMessage = statusMessage;
				return false;
			}
		}

		if (rideMinDropHeight > 0 && !getRideMinDropHeightRequirementFulfilled())
		{
			errorMessage = getRideMinDropHeightRequirementText();
			return false;
		}

		if (rideMinIntensity > 0f && !getRideIntensityRequirementFulfilled())
		{
			errorMessage = getRideIntensityRequirementText();
			return false;
		}

		if (rideMinSpeed > 0f && !getRideMinSpeedRequirementFulfilled())
		{
			errorMessage = getRideMinSpeedRequirementText();
			return false;
		}

		if (rideMinLength > 0f && !getRideMinLengthRequirementFulfilled())
		{
			errorMessage = getRideMinLengthRequirementText();
			return false;
		}

		if (rideMinInversionsCount > 0 && !getRideMinInversionsCountRequirementFulfilled())
		{
			errorMessage = getRideMinInversionsCountRequirementText();
			return false;
		}

		if (synchronizedRidesCount > 0 && !getSynchronizedRidesCountFulfilled())
		{
			errorMessage = getSynchronizedRidesRequirementText();
			return false;
		}

		if (isFlatRideBuildChallenge && !getFlatRideBuildChallengeFulfilled())
		{
			errorMessage = getFlatRideBuildChallengeRequirementText();
			return false;
		}

		return true;
	}
}
