/*
 * Converts park time counts into calendar values. A year lasts 3600, a month 300 and a week 75, so
 * a year has 12 months of 4 weeks each. Each getter without arguments applies its counterpart to
 * ParkInfo.ParkTime.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Calendar
{
	public static int getYear()
	{
		return Calendar.getYear(ParkInfo.ParkTime);
	}

	public static int getYear(int time)
	{
		// Years and months are 1-based: time 3900 is year 2, month 2.
		return time / 3600 + 1;
	}

	public static int getMonth()
	{
		return Calendar.getMonth(ParkInfo.ParkTime);
	}

	public static int getMonth(int time)
	{
		return time % 3600 / 300 + 1;
	}

	public static int getWeek()
	{
		return Calendar.getWeek(ParkInfo.ParkTime);
	}

	public static int getWeek(int time)
	{
		// Weeks are 0-based and counted within the year, 0..47, so time 3900 gives week 4.
		return time % 3600 / 75;
	}

	public static int getAbsoluteWeek()
	{
		return ParkInfo.ParkTime / 75;
	}

	public static float getMonthProgress()
	{
		return Calendar.getMonthProgress(ParkInfo.ParkTime);
	}

	public static float getMonthProgress(int time)
	{
		// This is the fraction of the current month elapsed: time 450 is 1.5 months into the year,
		// giving 0.5.
		float monthsIntoYear = (float)(time % 3600) / 300f;
		return monthsIntoYear - (float)Mathf.FloorToInt(monthsIntoYear);
	}

	public static Calendar.Season getSeason()
	{
		return Calendar.getSeason(ParkInfo.ParkTime);
	}

	public static Calendar.Season getSeason(int time)
	{
		int month = Calendar.getMonth(time);
		if (month == 12 || month == 1 || month == 2)
		{
			return Calendar.Season.WINTER;
		}
		if (month == 3 || month == 4 || month == 5)
		{
			return Calendar.Season.SPRING;
		}
		if (month == 6 || month == 7 || month == 8)
		{
			return Calendar.Season.SUMMER;
		}
		return Calendar.Season.AUTUMN;
	}

	public static float getSeasonProgress()
	{
		return Calendar.getSeasonProgress(ParkInfo.ParkTime);
	}

	/// <summary>
	/// Winter runs from December across the year boundary, so January and February get 12 added
	/// before 12 is subtracted. Half-way through January gives (13.5 - 12) / 3 = 0.5, and
	/// mid-December gives about 0.17. Other seasons subtract their first month, such as 3 for
	/// spring.
	/// </summary>
	public static float getSeasonProgress(int time)
	{
		int seasonIndex = (int)Calendar.getSeason(time);
		float fractionalMonth = (float)Calendar.getMonth(time) + Calendar.getMonthProgress(time);
		if (seasonIndex == (int)Calendar.Season.WINTER)
		{
			if (fractionalMonth < 12f)
			{
				fractionalMonth += 12f;
			}
			return (fractionalMonth - 12f) / 3f;
		}
		if (seasonIndex == (int)Calendar.Season.SPRING)
		{
			return (fractionalMonth - 3f) / 3f;
		}
		if (seasonIndex == (int)Calendar.Season.SUMMER)
		{
			return (fractionalMonth - 6f) / 3f;
		}
		return (fractionalMonth - 9f) / 3f;
	}

	public static List<string> getMonthNames()
	{
		List<string> monthNames = new List<string>();
		for (int i = 1; i < 13; i++)
		{
			monthNames.Add(Calendar.getMonthName(i));
		}
		return monthNames;
	}

	public static string getMonthName(int month)
	{
		switch (month)
		{
		case 1:
			return I18N.GetString("January");
		case 2:
			return I18N.GetString("February");
		case 3:
			return I18N.GetString("March");
		case 4:
			return I18N.GetString("April");
		case 5:
			return I18N.GetString("May");
		case 6:
			return I18N.GetString("June");
		case 7:
			return I18N.GetString("July");
		case 8:
			return I18N.GetString("August");
		case 9:
			return I18N.GetString("September");
		case 10:
			return I18N.GetString("October");
		case 11:
			return I18N.GetString("November");
		// Any value outside 1..11, including 0 or 13, maps to December.
		default:
			return I18N.GetString("December");
		}
	}

	public enum Season
	{
		WINTER,
		SPRING,
		SUMMER,
		AUTUMN
	}
}
