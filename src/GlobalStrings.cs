/*
 * Supplies user-facing texts as static read-only properties and helper methods, each passing an
 * English sentence to I18N.GetString when it is read rather than storing the result. Helpers fill
 * numbered placeholders from an object[] whose order must match {0}, {1} and {2} in the sentence.
 * A few icon properties return rich-text sprite tags as plain literals without going through I18N.
 * getGlobalText maps the GlobalText enum to description paragraphs, and the tooltips property
 * builds a fresh string-keyed dictionary of further descriptions on every access.
 */
using UnityEngine;

/// <summary>
/// Abstract with only static members, so it is never instantiated.
/// </summary>
public abstract class GlobalStrings
{
    #region common

    /// <summary>
    /// Each property body calls I18N.GetString on every read, so a caller that keeps the returned
    /// string holds the text as it was at that moment.
    /// </summary>
    public static string TRACKBUILDER_CANT_BUILD_ON_SLOPES
    {
        get
        {
            return I18N.GetString("Can't build on slopes");
        }
    }

    public static string TRACKBUILDER_CANT_BUILD_ON_STEEP_SLOPES
    {
        get
        {
            return I18N.GetString("Can't build on steep slopes");
        }
    }

    public static string TRACKBUILDER_CAN_ONLY_BUILD_ON_STEEP_DOWNWARD_SLOPES
    {
        get
        {
            return I18N.GetString("Can only be built on steep downward slopes");
        }
    }

    public static string TRACKBUILDER_CAN_ONLY_BUILD_ON_DOWNWARD_SLOPES
    {
        get
        {
            return I18N.GetString("Can only be built on downward slopes");
        }
    }

    public static string TRACKBUILDER_CANT_BUILD_ON_SLOPE_TRANSITIONS
    {
        get
        {
            return I18N.GetString("Can't build on slope transitions");
        }
    }

    public static string TRACKBUILDER_CANT_BUILD_VERTICAL
    {
        get
        {
            return I18N.GetString("Can't build vertical");
        }
    }

    public static string TRACKBUILDER_CANT_BUILD_DIAGONALLY
    {
        get
        {
            return I18N.GetString("Can't build diagonally");
        }
    }

    public static string TRACKBUILDER_CANT_BUILD_CURVED
    {
        get
        {
            return I18N.GetString("Can't build curved");
        }
    }

    public static string TRACKBUILDER_CANT_BUILD_BANKED
    {
        get
        {
            return I18N.GetString("Can't build banked");
        }
    }

    public static string TRACKBUILDER_CANT_BUILD_IN_STATIONS
    {
        get
        {
            return I18N.GetString("Can't build in stations");
        }
    }

    public static string TRACKBUILDER_CANT_BUILD_ON_WIDE_TRACKS
    {
        get
        {
            return I18N.GetString("Can't build on wide tracks");
        }
    }

    public static string NO_BUILDING_RIGHTS_FOR_LOCATION
    {
        get
        {
            return I18N.GetString("The park does not own building rights for this location.");
        }
    }

    public static string OBJECT_CANT_REMOVE
    {
        get
        {
            return I18N.GetString("This can't be removed.");
        }
    }

    public static string OBJECT_MUST_PLACE_ON_WATER
    {
        get
        {
            return I18N.GetString("This must be placed on water.");
        }
    }

    public static string OBJECT_MUST_PLACE_ON_TRACK
    {
        get
        {
            return I18N.GetString("This must be placed on the ride track.");
        }
    }

    public static string ATTRACTION_MAKE_SURE_MECHANICS_CAN_REACH_EXIT
    {
        get
        {
            return I18N.GetString("Make sure that there are Mechanics who can reach the rides exit.");
        }
    }

    public static string NOT_RESEARCHED
    {
        get
        {
            return I18N.GetString("Not researched.");
        }
    }

    public static string POPULARITY_INCREASE_HIGH_TEMPERATURES
    {
        get
        {
            return I18N.GetString("Increased popularity during high temperatures");
        }
    }

    public static string POPULARITY_INCREASE_LOW_TEMPERATURES
    {
        get
        {
            return I18N.GetString("Increased popularity during low temperatures");
        }
    }

    public static string POPULARITY_INCREASE_RAIN
    {
        get
        {
            return I18N.GetString("Increased popularity during rain");
        }
    }

    /// <summary>
    /// Icon getters return fixed rich-text sprite tags and skip I18N, so they come back the same
    /// whatever the language; the escaped quotes keep both attribute values quoted.
    /// </summary>
    public static string POPULARITY_ICON_HIGH_TEMPERATURE
    {
        get
        {
            return "<sprite=\"ui_weather_sunny\" name=\"ui_weather_sunny\">";
        }
    }

    public static string POPULARITY_ICON_LOW_TEMPERATURE
    {
        get
        {
            return "<sprite=\"ui_weather_snowflake\" name=\"ui_weather_snowflake\">";
        }
    }

    public static string POPULARITY_ICON_RAIN
    {
        get
        {
            return "<sprite=\"ui_weather_raindrop\" name=\"ui_weather_raindrop\">";
        }
    }

    public static string SCENIC_RIDE_EXPLANATION
    {
        get
        {
            return I18N.GetString("Guests will look for fun things to do while riding scenic rides.");
        }
    }

    public static string NOT_ENOUGH_MONEY
    {
        get
        {
            return I18N.GetString("You don't have enough money.");
        }
    }

    public static string LOCATION_OCCUPIED
    {
        get
        {
            return I18N.GetString("This location is already occupied.");
        }
    }

    public static string CANT_BUILD_UNDERGROUND
    {
        get
        {
            return I18N.GetString("You can't build underground in this scenario.");
        }
    }

    public static string CLOCKWISE
    {
        get
        {
            return I18N.GetString("Clockwise");
        }
    }

    public static string COUNTERCLOCKWISE
    {
        get
        {
            return I18N.GetString("Counter-Clockwise");
        }
    }

    /// <summary>
    /// The optional-goal and required-goal variants differ only in wording; both embed \n line
    /// breaks inside the string passed for lookup.
    /// </summary>
    public static string BUILDING_VIOLATES_NO_BUILDING_WHILE_PAUSING_GOAL_OPTIONAL
    {
        get
        {
            return I18N.GetString("This scenario has an optional challenge goal that requires you to win without building while paused.\nDo you really want to build?\nYou can still win this scenario but won't be able to complete all challenge goals.");
        }
    }

    public static string BUILDING_VIOLATES_NO_BUILDING_WHILE_PAUSING_GOAL
    {
        get
        {
            return I18N.GetString("This scenario has a goal that requires you to win without building while paused.\nDo you really want to build?");
        }
    }

    public static string PERSON_THOUGHT_FEELING_SICK
    {
        get
        {
            return I18N.GetString("I'm feeling sick...");
        }
    }

    public static string IO_WRITING_FILE_FAILED
    {
        get
        {
            return I18N.GetString("There was a problem with writing the file.");
        }
    }

    #endregion
    #region helper strings

    /// <summary>
    /// Fills {0} from MathUtility.floorToTileY, {1} from ceilToTileY and {2} from roundToNearest
    /// with a step of 0.25, all applied to the same waterHeight; the values are boxed into the
    /// object[] in placeholder order.
    /// </summary>
    public static string waterMustBeRaisedInUnitIncrement(float waterHeight)
    {
        return I18N.GetString("The water must be raised to a 0.5 unit increment (for example {0} or {1}, not {2}).", new object[] { MathUtility.floorToTileY(waterHeight), MathUtility.ceilToTileY(waterHeight), MathUtility.roundToNearest(waterHeight, 0.25f) });
    }

    /// <summary>
    /// item goes into {0} and location into {1}; passing them the other way round swaps the words
    /// in the sentence, as with the other two-argument helpers here.
    /// </summary>
    public static string notPayingThatMuchForItemFromLocation(string item, string location)
    {
        return I18N.GetString("I'm not paying that much for a {0} from {1}!", new object[] { item, location });
    }

    public static string cantAffordItemFromLocation(string item, string location)
    {
        return I18N.GetString("I can't afford this {0} from {1}!", new object[] { item, location });
    }

    public static string getCantReachString(string targetName)
    {
        return I18N.GetString("I can't get to {0}!", new object[] { targetName });
    }

    /// <summary>
    /// Of the two overloads, this one names the editor in {0}; the parameterless one below has no
    /// placeholder and serves callers without a name.
    /// </summary>
    public static string getTrackAlreadyBeingEditedString(string editorName)
    {
        return I18N.GetString("This track is already being edited by {0}", new object[] { editorName });
    }

    public static string getTrackAlreadyBeingEditedString()
    {
        return I18N.GetString("This track is already being edited");
    }

    /// <summary>
    /// The int is boxed into the argument array, so a count of 3 fills {0} directly ahead of the x.
    /// </summary>
    public static string getExistingCountInParkString(int existingCount)
    {
        return I18N.GetString("Already {0}x in this park.", new object[] { existingCount });
    }

    public static string itemBoughtFromLocation(string product, string location)
    {
        return I18N.GetString("{0}, bought from {1}", new object[] { product, location });
    }

    /// <summary>
    /// Reads GameController.Instance.park.scenario.goals.timeLeft when called, so Instance, park,
    /// scenario and goals must all be non-null; a null anywhere in that chain throws
    /// NullReferenceException.
    /// </summary>
    public static string getHoldGoalsToWinString()
    {
        return I18N.GetString("Hold the goals at 100% completion for {0} to win.", new object[] { TextUtility.formatTimespan(GameController.Instance.park.scenario.goals.timeLeft, false) });
    }

    /// <summary>
    /// folderPath lands inside escaped quotes at {0}; the sentence also carries a \n break, and the
    /// whole string goes to I18N as one entry.
    /// </summary>
    public static string getUnauthorizedAccessErrorMessage(string folderPath)
    {
        return I18N.GetString("Your PC disallowed the game from accessing files in the \"{0}\" folder.\nSome antivirus tools prevent all programs they don't know from accessing files. If you're using one please make sure that it trusts Parkitect.", new object[] { folderPath });
    }

    #endregion
    #region global description texts

    /// <summary>
    /// None is the first member and so has value 0, which makes it the value of an unset GlobalText
    /// field.
    /// </summary>
    public enum GlobalText
    {
        None,
        DESCRIPTION_HAPPINESS,
        DESCRIPTION_TIREDNESS,
        DESCRIPTION_HUNGER,
        DESCRIPTION_THIRST,
        DESCRIPTION_TOILET,
        DESCRIPTION_NAUSEA,
        DESCRIPTION_IMMERSION
    }

    /// <summary>
    /// Switches on the enum and returns a translated paragraph for each DESCRIPTION_ member; a new
    /// member needs its own case, or it falls to the default.
    /// </summary>
    public static string getGlobalText(GlobalText globalText)
    {
        switch (globalText)
        {
        case GlobalText.DESCRIPTION_HAPPINESS:
            return I18N.GetString("Making guests happy is the goal of a theme park. Happy guests will stay longer and are generally more easy to deal with.");

        case GlobalText.DESCRIPTION_TIREDNESS:
            return I18N.GetString("People get tired after a while and your park should provide enough benches for them to take a rest. Tired guests walk slowly and might leave your park eventually.");

        case GlobalText.DESCRIPTION_HUNGER:
            return I18N.GetString("Hungry guests might get angry and leave your park.");

        case GlobalText.DESCRIPTION_THIRST:
            return I18N.GetString("Thirsty guests might get angry and leave your park. How quickly guests get thirsty and what kinds of drinks they prefer depends on the climate.");

        case GlobalText.DESCRIPTION_TOILET:
            return I18N.GetString("You don't <i>have</i> to provide toilets, but it's probably for the best if you do.");

        case GlobalText.DESCRIPTION_NAUSEA:
            return I18N.GetString("Not everyone can handle crazy rides and some guests might get sick. Provide some benches or First Aid Rooms for guests to recover, or strategically place trash bins to prevent a bigger accident.");

        case GlobalText.DESCRIPTION_IMMERSION:
            return I18N.GetString("Guests don't want to see park utility buildings and enjoy being in nicely decorated parks. The more immersed they are the easier it is to keep them happy and the longer they will stay in the park.");

        // None, and any integer cast to GlobalText that matches no case, returns an empty string
        // rather than null, so callers always get a non-null string.
        default:
            return "";
        }
    }

    #endregion
    #region tooltips

    /// <summary>
    /// Builds a new Dictionary and translates all four entries on every get, so edits to a returned
    /// dictionary are lost and each read repeats the work; indexing with a key other than the four
    /// throws KeyNotFoundException.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, string> tooltips
    {
        get
        {
            // The collection initializer calls Add for each pair, so a repeated key would throw
            // ArgumentException on every read; DESCRIPTION_NAUSEA here is a separate text from
            // GlobalText.DESCRIPTION_NAUSEA.
            return new System.Collections.Generic.Dictionary<string, string>()
            {
                { "DESCRIPTION_EXCITEMENT", I18N.GetString("Exciting rides attract more guests and can charge a higher entrance fee. A varied ride design is important, and decorations help too.") },
                { "DESCRIPTION_INTENSITY", I18N.GetString("Some guests like intense elements such as high G forces, tall drops and inversions - some don't. Their preferences can change slightly as they spend time in the park.") },
                { "DESCRIPTION_NAUSEA", I18N.GetString("Some guests are more tolerant to this than others, but too much spinning or abrupt direction changes increase the chance that the Janitors have to clean up some messes...") },
                { "DESCRIPTION_DECORATION", I18N.GetString("Decorating the queue and ride itself makes it more exciting.") }
            };
        }
    }

    #endregion
}
