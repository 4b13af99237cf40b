/*
 * Holds the measurements of a tracked ride's run and turns them into intensity, nausea and
 * excitement ratings. calculateRatings reads the peak g-forces, drops, inversions, velocities,
 * airtime and counters. It sums polynomial terms scaled by the ride's multipliers for intensity
 * and nausea and adds the ride's contribution curves for excitement. It then clamps each rating to
 * 0 to 3 and hands this object to the ride's updateStats. Fields saved only in multiplayer hold
 * in-progress measurement state, and the private-set properties are recomputed on every rating
 * pass without being saved.
 */
using System;
using UnityEngine;

public class TrackedRideStats : SerializedRawObject
{
	[Serialized]
	public float maxVertG;

	[Serialized]
	public float minLatG;

	[Serialized]
	public float maxLatG;

	[Serialized]
	public float minLongG;

	[Serialized]
	public float maxLongG;

	[Serialized]
	public float maxVelocity;

	[Serialized]
	public float maxVelocityT;

	[Serialized]
	public int drops;

	[Serialized]
	public float totalDropHeight;

	[Serialized]
	public float biggestDrop;

	[Serialized]
	public float biggestDropStartT;

	[Serialized]
	public int inversions;

	[Serialized]
	public float rideLengthDistance;

	[Serialized]
	public float rideLengthDistanceUnderground;

	[Serialized]
	public float rideCoveredPercentage;

	public float positiveVertGIntensity
	{
		get;
		private set;
	}

	public float negativeVertGIntensity
	{
		get;
		private set;
	}

	public float peakLatGIntensity
	{
		get;
		private set;
	}

	public float decelerationIntensity
	{
		get;
		private set;
	}

	public float highestDropIntensity
	{
		get;
		private set;
	}

	public float inversionsIntensity
	{
		get;
		private set;
	}

	public float velocityIntensity
	{
		get;
		private set;
	}

	[Serialized]
	public float ratingExcitement;

	[Serialized]
	public float ratingIntensity;

	[Serialized]
	public float ratingNausea;

	[Serialized]
	public float duration;

	[Serialized]
	public float airTime;

	[Serialized]
	public float averageVelocity;

	[Serialized]
	public int headChoppers;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float previousDirectionLatG;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float previousDirectionChangeTime;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float latGTime;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public bool isInverted;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public bool isDropping;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public bool isUnderground;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float currentDropStartT;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float currentDropStartHeight;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public bool isZeroG;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public bool isInHeadChopper;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float velocitySum;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public int measurementsCount;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public int currentTrackSegmentIndex;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float currentSegmentMaxG;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float currentSegmentAirtime;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float currentSegmentMaxVelocity;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float maxSegmentAirtime;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float latGMeasurementsSum;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public int latGMeasurementsCount;

	public float dropsExcitement
	{
		get;
		private set;
	}

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public int directionChanges;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public int nauseatingDirectionChanges;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public int undergroundOvergroundChanges;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public int trackAttachments;

	public float dropsMultiplicatorAverageHeight
	{
		get;
		private set;
	}

	public float inversionsExcitement
	{
		get;
		private set;
	}

	public float airtimeExcitement
	{
		get;
		private set;
	}

	public float velocityExcitement
	{
		get;
		private set;
	}

	public float accelerationExcitement
	{
		get;
		private set;
	}

	public float averageLatGExcitement
	{
		get;
		private set;
	}

	public float excitementMultiplicatorRideLengthTime
	{
		get;
		private set;
	}

	public float excitementMultiplicatorIntensity
	{
		get;
		private set;
	}

	public float gForcesNausea
	{
		get;
		private set;
	}

	public float inversionsNausea
	{
		get;
		private set;
	}

	public float latGTimeNausea
	{
		get;
		private set;
	}

	public float dropsNausea
	{
		get;
		private set;
	}

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public bool isInNauseatingDirectionChange;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float averageLatG;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float time;

	[Serialized]
	[OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public float lastRecordedStatsDataPointTime;

	/// <summary>
	/// Starts at 1, where both vertical g curves below give about 0.
	/// </summary>
	[Serialized]
	public float minVertG = 1f;

	public void startTracking(TrackedRide trackedRide)
	{
		// Only the run clock is zeroed here; the other counters keep their values.
		trackedRide.startedRunningAtTime = ParkInfo.ParkTimeDouble;
		time = 0f;
	}

	public void calculateRatings(TrackedRide trackedRide)
	{
		float runDuration = time;
		// With up-to-date stats, a race ride whose run outlasts its listed duration keeps its
		// current stats on 95 percent of passes, returning before anything is recalculated. The
		// check is skipped only for a closed ride in multiplayer.
		if (!trackedRide.isClosed() || !CommandController.Instance.isInMultiplayerMode())
		{
			if (trackedRide.isRace)
			{
				if (runDuration > trackedRide.getDuration() && !trackedRide.statsAreOutdated)
				{
					if (RandomGenerator.Instance().value < 0.95f)
					{
						return;
					}
				}
			}
		}
		// A ride without an attachment list counts 0 attachments.
		trackAttachments = ((trackedRide.trackAttachments != null) ? trackedRide.trackAttachments.Count : 0);
		rideLengthDistance = 0f;
		rideLengthDistanceUnderground = 0f;
		float rainProtectionSum = 0f;
		foreach (TrackSegment4 trackSegment in trackedRide.Track.trackSegments)
		{
			rideLengthDistance += trackSegment.getLength(0);
			rideLengthDistanceUnderground += trackSegment.undergroundLength;
			rainProtectionSum += trackSegment.getRainProtection();
		}
		// Guards the division; with no segments the covered percentage keeps its previous value.
		if (trackedRide.Track.trackSegments.Count > 0)
		{
			rideCoveredPercentage = rainProtectionSum / (float)trackedRide.Track.trackSegments.Count;
		}
		// Lengths are scaled by 3 and by the lap count: 100 summed per lap over 2 laps gives 600.
		rideLengthDistance *= 3f * trackedRide.laps;
		rideLengthDistanceUnderground *= 3f * trackedRide.laps;
		duration = runDuration;
		float durationMinutes = runDuration / 60f;
		// Averages are updated only when samples exist; otherwise the previous values stay.
		if (measurementsCount > 0)
		{
			averageVelocity = velocitySum / (float)measurementsCount;
		}
		if (latGMeasurementsCount > 0)
		{
			averageLatG = latGMeasurementsSum / (float)latGMeasurementsCount;
		}
		float peakLatG = Mathf.Max(Mathf.Abs(minLatG), maxLatG);
		// The cubic is near 0 at 1 g and about 0.134 at 3 g, before the ride's multiplier and the
		// 0 to 10 clamp.
		positiveVertGIntensity = Mathf.Clamp((0.000807645f * Mathf.Pow(maxVertG, 3f) - 0.000864681f * Mathf.Pow(maxVertG, 2f) + 0.0601511f * maxVertG - 0.060094f) * trackedRide.positiveVertGMultiplierIntensity, 0f, 10f);
		negativeVertGIntensity = 1f;
		// Negative vertical g uses the same cubic on its magnitude, or a quadratic clamped to 0 to
		// 1 when above -5, and stays 1 at -5 or below. Example: -1 gives 0.0311 + 0.0511 - 0.0333
		// = 0.049.
		if (trackedRide.useSameRatingCurveForPositiveAndNegativeVertG)
		{
			negativeVertGIntensity = Mathf.Clamp((0.000807645f * Mathf.Pow(Mathf.Abs(minVertG), 3f) - 0.000864681f * Mathf.Pow(Mathf.Abs(minVertG), 2f) + 0.0601511f * Mathf.Abs(minVertG) - 0.060094f) * trackedRide.negativeVertGMultiplierIntensity, 0f, 10f);
		}
		else if (minVertG > -5f)
		{
			negativeVertGIntensity = Mathf.Clamp01((0.0311111f * Mathf.Pow(minVertG, 2f) - 0.0511111f * minVertG - 0.0333333f) * trackedRide.negativeVertGMultiplierIntensity);
		}
		peakLatGIntensity = Mathf.Clamp((0.0320149f * Mathf.Pow(peakLatG, 2f) + 0.0428867f * peakLatG - 0.00985793f) * trackedRide.peakLatGMultiplierIntensity, 0f, 10f);
		decelerationIntensity = Mathf.Clamp01((0.0121212f * Mathf.Pow(minLongG, 2f) - 0.10303f * minLongG - 0.0545455f) * trackedRide.decelerationMultiplierIntensity);
		// A biggest drop of 50 gives about 0.12 before the multiplier.
		highestDropIntensity = Mathf.Clamp01((2.05128E-07f * Mathf.Pow(biggestDrop, 3f) - 2.97436E-05f * Mathf.Pow(biggestDrop, 2f) + 0.00337436f * biggestDrop) * trackedRide.highestDropMultiplierIntensity);
		// Five inversions give about 0.212 before the multiplier.
		inversionsIntensity = Mathf.Clamp01((0.00014881f * Mathf.Pow(inversions, 3f) - 0.00357143f * Mathf.Pow(inversions, 2f) + 0.0565476f * (float)inversions) * trackedRide.inversionsMultiplierIntensity);
		// Velocity is multiplied by 3.6 and capped at 200 before the curve.
		float maxVelocityKmh = Mathf.Clamp(maxVelocity * 3.6f, 0f, 200f);
		velocityIntensity = Mathf.Clamp01((-1.5229E-08f * Mathf.Pow(maxVelocityKmh, 3f) + 4.13621E-06f * Mathf.Pow(maxVelocityKmh, 2f) + 0.000825171f * maxVelocityKmh - 0.0086501f) * trackedRide.velocityMultiplierIntensity);
		float attachmentsIntensity = Mathf.Clamp(0.00961849f * (float)trackAttachments - 0.000572773f * Mathf.Pow(trackAttachments, 2f) + 1.10924E-05f * Mathf.Pow(trackAttachments, 3f), 0f, 0.05f);
		// Only the larger of the positive and negative vertical terms counts, and the sum is
		// floored at 0 before the ride's bonus multiplier.
		ratingIntensity = Mathf.Max(0f, trackedRide.baseIntensity + Mathf.Max(positiveVertGIntensity, negativeVertGIntensity) + peakLatGIntensity + decelerationIntensity + highestDropIntensity + inversionsIntensity + velocityIntensity + attachmentsIntensity);
		ratingIntensity *= trackedRide.getIntensityBonusMultiplier();
		if (trackedRide.isRace)
		{
			// Races add 0.012 per train up to 12, so 20 trains add 0.144, plus a length term
			// clamped to 0 to 0.3.
			ratingIntensity += (float)Mathf.Min(trackedRide.Track.trains.Count, 12) * 0.012f;
			ratingIntensity += Mathf.Clamp(-2.5E-08f * Mathf.Pow(rideLengthDistance, 2f) + 0.0001725f * rideLengthDistance - 0.00125f, 0f, 0.3f);
		}
		// Nausea uses the largest magnitude among the vertical, lateral and longitudinal extremes.
		float peakG = Mathf.Max(Mathf.Max(Mathf.Max(Mathf.Abs(minVertG), maxVertG), Mathf.Max(Mathf.Abs(minLatG), maxLatG)), Mathf.Max(Mathf.Abs(minLongG), maxLongG));
		gForcesNausea = Mathf.Clamp01((0.000429946f * Mathf.Pow(peakG, 3f) - 0.00332419f * Mathf.Pow(peakG, 2f) + 0.0441168f * peakG - 0.0412226f) * trackedRide.gForcesMultiplierNausea);
		latGTimeNausea = Mathf.Clamp01((2.84722E-05f * Mathf.Pow(latGTime, 2f) + 0.00521528f * latGTime) * trackedRide.latGTimeMultiplierNausea);
		float peakLatGForNausea = Mathf.Max(Mathf.Abs(minLatG), maxLatG);
		// The lateral time term is scaled by peak lateral g: 0 g keeps 0.1 of it, 1 g keeps 0.45
		// and 2 g or more keeps all of it.
		latGTimeNausea *= Mathf.Clamp01(0.1f * Mathf.Pow(peakLatGForNausea, 2f) + 0.25f * peakLatGForNausea + 0.1f);
		float clampedInversions = Mathf.Clamp((float)inversions, 0f, 14f);
		inversionsNausea = Mathf.Clamp01((-0.000124008f * Mathf.Pow(clampedInversions, 3f) + 0.00228175f * Mathf.Pow(clampedInversions, 2f) + 0.0209325f * clampedInversions) * trackedRide.inversionsMultiplierNausea);
		dropsNausea = Mathf.Clamp01((0.000134278f * Mathf.Pow(drops, 2f) + 0.00464136f * (float)drops - 0.000475921f) * trackedRide.dropsMultiplierNausea);
		ratingNausea = Mathf.Max(0f, trackedRide.baseNausea + gForcesNausea + latGTimeNausea + inversionsNausea + dropsNausea);
		ratingNausea *= trackedRide.getNauseaBonusMultiplier();
		float directionChangesPerMinute = 0f;
		// A zero duration leaves direction changes per minute at 0 instead of dividing by zero.
		if (durationMinutes != 0f)
		{
			directionChangesPerMinute = (float)directionChanges / durationMinutes;
		}
		float excitement = trackedRide.baseExcitement;
		float contribution = trackedRide.rideLengthTimeContributionExcitement.Evaluate(durationMinutes);
		excitement += contribution;
		contribution = trackedRide.directionChangesPerMinuteContributionExcitement.Evaluate(directionChangesPerMinute);
		excitement += contribution;
		contribution = trackedRide.dropsContributionExcitement.Evaluate((float)drops);
		excitement += contribution;
		contribution = trackedRide.inversionsContributionExcitement.Evaluate((float)inversions);
		excitement += contribution;
		contribution = trackedRide.airtimeContributionExcitement.Evaluate(airTime);
		excitement += contribution;
		contribution = trackedRide.velocityContributionExcitement.Evaluate(maxVelocity * 3.6f);
		excitement += contribution;
		contribution = trackedRide.maxPositiveVertGContributionExcitement.Evaluate(maxVertG);
		excitement += contribution;
		contribution = trackedRide.accelerationContributionExcitement.Evaluate(maxLongG);
		excitement += contribution;
		contribution = trackedRide.averageLatGContributionExcitement.Evaluate(averageLatG);
		excitement += contribution;
		// Underground and overground switches add about 0.039 for one switch. The curve peaks near
		// 7.5 switches at about 0.156, clamped to 0.15, and falls back to 0 at 15.
		contribution = Mathf.Clamp(-0.00277778f * Mathf.Pow(undergroundOvergroundChanges, 2f) + 0.0416667f * (float)undergroundOvergroundChanges, 0f, 0.15f);
		excitement += contribution;
		contribution = Mathf.Clamp(0.0097518f * (float)trackAttachments - 0.000623434f * Mathf.Pow(trackAttachments, 2f) + 1.31672E-05f * Mathf.Pow(trackAttachments, 3f), 0f, 0.05f);
		excitement += contribution;
		ratingExcitement = excitement;
		if (trackedRide.isRace)
		{
			ratingExcitement += (float)Mathf.Min(trackedRide.Track.trains.Count, 12) * 0.008f;
		}
		// Train length adds at most 0.05, reached at a length of 5.
		ratingExcitement += Mathf.Clamp(trackedRide.trainLength / 100f, 0f, 0.05f);
		ratingExcitement *= trackedRide.getExcitementBonusMultiplier();
		ratingExcitement += trackedRide.maxDecorationContributionExcitement * trackedRide.getDecoResultScore();
		// Short runs are scaled down: the factor is 0.25 at duration 0, about 0.85 at 30 and
		// reaches 1 near 35.
		ratingExcitement *= Mathf.Clamp01(0.000257143f * runDuration * runDuration + 0.0124286f * runDuration + 0.25f);
		// Above 0.9 intensity, excitement shrinks: the factor is 1 at 0.9 and 0.4 at 1.5, and hits
		// its 0.05 floor near 1.69. excitementImportanceIntensity blends between the unchanged and
		// the fully scaled value.
		if (ratingIntensity > 0.9f)
		{
			excitementMultiplicatorIntensity = Mathf.Clamp(-1.11111f * Mathf.Pow(ratingIntensity, 2f) + 1.66667f * ratingIntensity + 0.4f, 0.05f, 1f);
			ratingExcitement = Mathf.Lerp(ratingExcitement, ratingExcitement * excitementMultiplicatorIntensity, trackedRide.excitementImportanceIntensity);
		}
		// NaN would pass through Mathf.Clamp because its comparisons are false, so it is replaced
		// by 0 first.
		if (float.IsNaN(ratingExcitement))
		{
			ratingExcitement = 0f;
		}
		if (float.IsNaN(ratingIntensity))
		{
			ratingIntensity = 0f;
		}
		if (float.IsNaN(ratingNausea))
		{
			ratingNausea = 0f;
		}
		ratingExcitement = Mathf.Clamp(ratingExcitement, 0f, 3f);
		ratingIntensity = Mathf.Clamp(ratingIntensity, 0f, 3f);
		ratingNausea = Mathf.Clamp(ratingNausea, 0f, 3f);
		// Called last so the ride receives the clamped ratings.
		trackedRide.updateStats(this);
	}
}
