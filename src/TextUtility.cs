using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Turns the game's values into the texts the interface shows: money, numbers, percentages, park
/// dates and times (300 seconds of park time make a month, 3600 a year), and measurements in the
/// unit system chosen in the settings.
/// </summary>
public static class TextUtility
{
	private const float feetPerMeter = 3.28084f;
	private static readonly Regex keyTokenRegex = new Regex(@"\{key:([A-Za-z0-9_]+)\}");

	private static bool imperial => Settings.Instance != null && Settings.Instance.unitSystem == Settings.UnitSystem.IMPERIAL;

	public static string formatNumber(double value, int decimals = 0)
	{
		return value.ToString("N" + decimals, CultureInfo.CurrentCulture);
	}

	/// <summary>
	/// Whole amounts without cents, others with two decimals; a loss gets the minus before the sign.
	/// </summary>
	public static string formatMoney(double value)
	{
		double rounded = Math.Round(value, 2);
		string number = Math.Abs(rounded).ToString(rounded == Math.Floor(rounded) ? "N0" : "N2", CultureInfo.CurrentCulture);
		return (rounded < 0 ? "-$" : "$") + number;
	}

	public static string formatPrice(double value)
	{
		return (value < 0 ? "-$" : "$") + Math.Abs(value).ToString("N2", CultureInfo.CurrentCulture);
	}

	/// <summary>
	/// 0.5 gives "50%".
	/// </summary>
	public static string formatPercentage(float value, int decimals = 0)
	{
		return formatNumber(value * 100, decimals) + "%";
	}

	/// <summary>
	/// A park time as its month and year, e.g. 3300 is "December, Year 1".
	/// </summary>
	public static string formatDate(int time)
	{
		return I18N.GetString("{0}, Year {1}", Calendar.getMonthName(Calendar.getMonth(time)), Calendar.getYear(time));
	}

	public static string formatDateShort(int month, int year)
	{
		string monthName = Calendar.getMonthName(month);
		return (monthName.Length > 3 ? monthName.Substring(0, 3) : monthName) + " " + year;
	}

	/// <summary>
	/// A span of park time in years, months and weeks; rounded gives only the largest unit.
	/// </summary>
	public static string formatTimespan(int time, bool rounded = false)
	{
		int years = time / 3600;
		int months = time % 3600 / 300;
		int weeks = time % 300 / 75;
		StringBuilder builder = new StringBuilder();
		if (years > 0)
		{
			builder.Append(I18N.GetPluralString("{0} year", "{0} years", years, years));
		}
		if (months > 0 && !(rounded && builder.Length > 0))
		{
			builder.Append((builder.Length > 0 ? ", " : "") + I18N.GetPluralString("{0} month", "{0} months", months, months));
		}
		if ((weeks > 0 || builder.Length == 0) && !(rounded && builder.Length > 0))
		{
			builder.Append((builder.Length > 0 ? ", " : "") + I18N.GetPluralString("{0} week", "{0} weeks", weeks, weeks));
		}
		return builder.ToString();
	}

	/// <summary>
	/// Seconds as "1:05" or, from an hour on, "1:01:05".
	/// </summary>
	public static string formatTime(float seconds)
	{
		TimeSpan span = TimeSpan.FromSeconds(Math.Max(0, seconds));
		return span.TotalHours >= 1 ? string.Format("{0}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds) : string.Format("{0}:{1:00}", span.Minutes, span.Seconds);
	}

	public static string formatTimeMinutes(float minutes)
	{
		return I18N.GetString("{0} min", formatNumber(minutes));
	}

	public static string formatTimeSeconds(float seconds)
	{
		return I18N.GetString("{0}s", formatNumber(seconds, 1));
	}

	public static string formatDistance(float meters)
	{
		return imperial ? formatNumber(meters * feetPerMeter, 1) + "ft" : formatNumber(meters, 1) + "m";
	}

	/// <summary>
	/// A height above the ground level of the park.
	/// </summary>
	public static string formatHeightmark(float y)
	{
		return formatDistance(y);
	}

	/// <summary>
	/// Tiles are one metre square.
	/// </summary>
	public static string formatArea(int tiles)
	{
		return imperial ? formatNumber(tiles * feetPerMeter * feetPerMeter) + "ft²" : formatNumber(tiles) + "m²";
	}

	public static string formatTemperature(float celsius)
	{
		return imperial ? formatNumber(celsius * 9 / 5 + 32) + "°F" : formatNumber(celsius) + "°C";
	}

	public static string formatGs(float gs)
	{
		return formatNumber(gs, 2) + "g";
	}

	public static float convertToDisplayVelocity(float metersPerSecond)
	{
		return metersPerSecond * (imperial ? 2.23694f : 3.6f);
	}

	public static float convertFromDisplayVelocity(float displayVelocity)
	{
		return displayVelocity / (imperial ? 2.23694f : 3.6f);
	}

	public static string getVelocityUnit()
	{
		return imperial ? "mph" : "km/h";
	}

	public static string formatVelocityValue(float metersPerSecond, int decimals)
	{
		return formatNumber(convertToDisplayVelocity(metersPerSecond), decimals);
	}

	public static string formatVelocity(float metersPerSecond, int decimals = 0)
	{
		return formatVelocityValue(metersPerSecond, decimals) + getVelocityUnit();
	}

	public static string formatExcitementRating(float rating, bool withTier = false)
	{
		return formatRating(rating, withTier ? getExcitementRatingTier(rating) : null);
	}

	public static string formatIntensityRating(float rating, bool withTier = false)
	{
		return formatRating(rating, withTier ? getIntensityRatingTier(rating) : null);
	}

	public static string formatNauseaRating(float rating, bool withTier = false)
	{
		return formatRating(rating, withTier ? getTier(rating, "Low", "Medium", "High", "Very High") : null);
	}

	private static string formatRating(float rating, string tier)
	{
		return formatPercentage(rating) + (tier != null ? " (" + tier + ")" : "");
	}

	private static string getExcitementRatingTier(float rating)
	{
		return getTier(rating, "Low", "Medium", "High", "Very High");
	}

	public static string getIntensityRatingTier(float rating)
	{
		return rating >= 1.25f ? I18N.GetString("Extreme") : getTier(rating, "Low", "Medium", "High", "Very High");
	}

	public static string getSceneryRatingTier(float score)
	{
		return getTier(score, "Poor", "Fair", "Good", "Excellent");
	}

	/// <summary>
	/// Quarters of 0 to 1: below 0.25 the first tier, from 0.75 on the last.
	/// </summary>
	private static string getTier(float value, params string[] tiers)
	{
		int index = Mathf.Clamp(Mathf.FloorToInt(value * tiers.Length), 0, tiers.Length - 1);
		return I18N.GetString(tiers[index]);
	}

	/// <summary>
	/// Replaces "{key:Identifier}" with the name of the key mapped to that input.
	/// </summary>
	public static string replaceKeyTokens(this string text)
	{
		return keyTokenRegex.Replace(text, match => InputManager.getKeyCodeName(match.Groups[1].Value));
	}

	/// <summary>
	/// Chat text without rich-text tags, control characters or surrounding spaces.
	/// </summary>
	public static string sanitizeChatInput(string message)
	{
		message = Regex.Replace(message ?? "", "<[^>]*>", "");
		StringBuilder builder = new StringBuilder(message.Length);
		foreach (char c in message)
		{
			if (!char.IsControl(c))
			{
				builder.Append(c);
			}
		}
		return builder.ToString().Trim();
	}
}
