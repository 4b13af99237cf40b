/*
 * Keeps baked animation durations and animation event times as serialized lists in a Unity asset,
 * and answers lookups by animator hash. A private dictionary cache sits in front of each list.
 * Each getter first checks its cache. On a miss it scans the list for the first entry with a
 * matching hash, uses the caller's fallback when none matches, and caches whichever value it
 * chose. Misses are cached as well, so a hash looked up once keeps returning that value for the
 * life of this instance, even if the lists change afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BakedDurations", menuName = "Animations/BakedDurations", order = 0)]
public class BakedDurations : ScriptableObject
{
   /// <summary>
   /// Equality and the hash code use only animatorHash, so two entries with the same hash but
   /// different strings or durations compare equal.
   /// </summary>
   [Serializable]
   public struct Duration
   {
      public string animatorString;

      public int animatorHash;

      public float duration;

      public bool Equals(Duration other)
      {
         return animatorHash == other.animatorHash;
      }

      public override bool Equals(object obj)
      {
         if (obj is Duration)
         {
            Duration duration = (Duration) obj;
            return Equals(duration);
         }

         return false;
      }

      public override int GetHashCode()
      {
         return animatorHash;
      }
   }

   /// <summary>
   /// Equality here compares both the event string and the hash, although getEventTime matches
   /// entries by hash alone.
   /// </summary>
   [Serializable]
   public struct AnimationEventTime
   {
      public string animatorEventString;

      public int animatorEventHash;

      public float time;

      public bool Equals(AnimationEventTime other)
      {
         return string.Equals(animatorEventString, other.animatorEventString) && animatorEventHash == other.animatorEventHash;
      }

      public override bool Equals(object obj)
      {
         if (obj is AnimationEventTime)
         {
            AnimationEventTime animatorEvent = (AnimationEventTime) obj;
            return Equals(animatorEvent);
         }
         return false;
      }

      public override int GetHashCode()
      {
         unchecked
         {
            // The string hash is multiplied by 397 and XORed with the event hash; unchecked lets
            // the product wrap on overflow. A null string contributes 0, so the result is then
            // just animatorEventHash.
            return (animatorEventString != null ? animatorEventString.GetHashCode() : 0) * 397 ^ animatorEventHash;
         }
      }
   }

    /// <summary>
    /// Serialized list scanned by getDuration; if two entries share a hash, the earlier one wins.
    /// </summary>
    public List<Duration> durations = new List<Duration>();

    /// <summary>
    /// Not serialized; it fills lazily on each lookup, hits and misses alike.
    /// </summary>
    private Dictionary<int, float> durationsCache = new Dictionary<int, float>();

    public List<AnimationEventTime> eventTimes = new List<AnimationEventTime>();

    private Dictionary<int, float> eventTimesCache = new Dictionary<int, float>();

    /// <summary>
    /// Example: for a hash absent from durations and called with the default fallback, the method
    /// returns 1.0 and caches it. A later call for the same hash with fallback 2.0 still returns
    /// 1.0, because the cache is checked before the fallback is used.
    /// </summary>
    public float getDuration (int animatorHash, float fallback = 1.0f)
   {
      if (durationsCache.TryGetValue(animatorHash, out float value))
      {
         return value;
      }

      value = fallback;
      foreach (Duration duration in durations)
      {
         if (duration.animatorHash != animatorHash) continue;
         value = duration.duration;
         break;
      }

      durationsCache[animatorHash] = value;
      return value;
   }

   /// <summary>
   /// Works like getDuration but over eventTimes, with a default of 0.5; the first fallback used
   /// for a hash is cached and reused on later calls.
   /// </summary>
   public float getEventTime (int animationEventHash, float fallback = 0.5f)
   {
      if (eventTimesCache.TryGetValue(animationEventHash, out float value))
      {
         return value;
      }

      value = fallback;
      foreach (AnimationEventTime eventTime in eventTimes)
      {
         if (eventTime.animatorEventHash != animationEventHash) continue;
         value = eventTime.time;
         break;
      }
      eventTimesCache[animationEventHash] = value;
      return value;
   }
}
