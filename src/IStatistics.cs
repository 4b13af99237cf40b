/*
 * Declares what a ride-going person tells attractions: intensity range, price rating, past visits,
 * favourite attraction, generosity and weather relevance. Also declares objects that report a
 * satisfaction rate with a change event.
 */
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;
using UnityEngine;

public interface IAttractionRider
{
	float getMinIntensity();
	float getMaxIntensity();
	float ratePriceStatisfaction(float price, float worth, string subject);
	void getPreviousVisitsInfo(Attraction attraction, out int previousVisitsCount, out int lastVisitTime);
	int getTimeSinceLastRideVisit();
	Attraction getFavoriteAttraction();
	float getGenerosityMultiplicator();
	bool getIsWeatherRelevant();
}
public interface IOpinionableObject
{
	MainThreadEvent OnSatisfactionRateChanged { get; }

	/// <summary>
	/// A value from 0 (bad) up to one (good)
	/// </summary>
	/// <returns></returns>
	float getSatisfactionRate();
}
