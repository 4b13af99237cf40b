/*
 * Builds the histogram data behind the market research graphs. Each GraphResult subclass samples
 * guests through getPopulation and turns one value per guest into a range of buckets 0 to 9. The
 * range is widened by spread, a random fuzz and the instance's skew. The guest's weight is shared
 * evenly over that range, so the ten buckets add up to 100 percent of the sample. The result is
 * kept as a serialized list of (bucket, percent) points that getResults returns, with localized
 * titles. ThoughtsResult instead counts thought texts among sampled guests and stores them as two
 * parallel arrays.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class GraphResult : SerializedRawObject
{
    /// <summary>
    /// Drawn once per instance, so every guest in one result is shifted by the same amount, in
    /// rating points before the division by 10.
    /// </summary>
    protected float skew = RandomGenerator.Instance().Range(-2, 2);
    /// <summary>
    /// Maximum random widening in rating points: per guest, the lower edge moves down by up to this
    /// much and the upper edge moves up by up to this much.
    /// </summary>
    protected float fuzzyRange = 15f;
    /// <summary>
    /// Fixed widening in rating points: half is taken off the lower edge and half is added to the
    /// upper.
    /// </summary>
    protected float spread = 2;

    /// <summary>
    /// Must fill the field that getResults returns; reach is the sampling fraction passed on to
    /// getPopulation.
    /// </summary>
    public abstract void calculate(float reach);
    public abstract string getGraphTitle();
    public abstract string getYAxisTitle();
    public abstract string getXAxisTitle();
    public abstract List<Vector2> getResults();

    /// <summary>
    /// Appends a percent sign to the x value; IntensityDistributionResult overrides this to show
    /// the bare number.
    /// </summary>
    public virtual string formatXAxisLabel(int value) 
    {
        return value + "%";
    }

    protected List<Guest> getPopulation(float reach)
    {
        // A guest is kept when its draw exceeds 1 - reach, so reach 0.25 keeps guests drawing
        // above 0.75. ToList fixes the sample, so the Count and the loop in calculate see the same
        // guests instead of drawing again.
        return GameController.Instance.park.getGuests()
            .Where(g => RandomGenerator.Instance().value > 1f - reach)
            .ToList();
    }
}

public class CleanlinessResult : GraphResult
{
    /// <summary>
    /// Filled by calculate; empty until it runs or the object is loaded.
    /// </summary>
    [Serialized] public List<Vector2> cleanlinessRatings = new List<Vector2>();

    public override void calculate(float reach)
    {
        Dictionary<int, float> ratingMap = new Dictionary<int, float>();
        // All ten buckets are created up front, so buckets no guest falls in still appear as zero
        // points.
        for (int i = 0; i < 10; i++)
        {
            ratingMap.Add(i, 0);
        }

        var population = getPopulation(reach);
        int sampleSize = population.Count;
        
        foreach (Guest guest in population)
        {
            float rating = guest.getCleanlinessRating();

            // Example: rating 0.42 with skew 1 and fuzz draws of -7 and +3 gives minimum =
            // floor((42 - 1 - 7 + 1) / 10) = 3 and maximum = floor((42 + 1 + 3 + 1) / 10) = 4.
            // Clamping puts out-of-range results in bucket 0 or 9. With 20 sampled guests, this
            // guest adds 2.5 to each of buckets 3 and 4.
            int minimum = Mathf.Clamp(Mathf.FloorToInt(((rating * 100) - (spread / 2) + RandomGenerator.Instance().Range(-fuzzyRange, 0) + skew) / 10), 0, 9);
            int maximum = Mathf.Clamp(Mathf.FloorToInt(((rating * 100) + (spread / 2) + RandomGenerator.Instance().Range(0, fuzzyRange) + skew) / 10), 0, 9);
            
            for (int i = minimum; i <= maximum; i++)
            {
                // Each guest adds a total of 100 / sampleSize, shared evenly over its buckets, so the
                // buckets sum to 100% of the sample. If the sample is empty, the loop never runs,
                // so there is no division by zero.
                ratingMap[i] += (1f / (maximum - minimum + 1) / sampleSize) * 100;
            }
        }
        
        // Replaces the previous list with (bucket, percent) points in the dictionary's enumeration
        // order.
        cleanlinessRatings = ratingMap.Select(c => new Vector2(c.Key, c.Value)).ToList();
    }

    public override string getGraphTitle()
    {
        return I18N.GetString("Cleanliness Rating");
    }

    public override string getYAxisTitle()
    {
        return I18N.GetString("Guest %");
    }

    public override string getXAxisTitle()
    {
        return I18N.GetString("Cleanliness Rating");
    }
    
    public override List<Vector2> getResults()
    {
        return cleanlinessRatings;
    }
}

public class DecorationResult : GraphResult
{
    [Serialized] public List<Vector2> decorationRatings = new List<Vector2>();

    public override void calculate(float reach)
    {
        Dictionary<int, float> ratingMap = new Dictionary<int, float>();
        for (int i = 0; i < 10; i++)
        {
            ratingMap.Add(i, 0);
        }
        
        var population = getPopulation(reach);
        int sampleSize = population.Count;

        for (int index = 0; index < population.Count; ++index)
        {
            // Same bucketing as CleanlinessResult, applied to each guest's decoration rating.
            float rating = population[index].getDecorationRating();
            
            int minimum = Mathf.Clamp(Mathf.FloorToInt(((rating * 100) - (spread / 2) + RandomGenerator.Instance().Range(-fuzzyRange, 0) + skew) / 10), 0, 9);
            int maximum = Mathf.Clamp(Mathf.FloorToInt(((rating * 100) + (spread / 2) + RandomGenerator.Instance().Range(0, fuzzyRange) + skew) / 10), 0, 9);
            
            for (int i = minimum; i <= maximum; i++)
            {
                ratingMap[i] += (1f / (maximum - minimum + 1) / sampleSize) * 100;
            }
        }

        decorationRatings = ratingMap.Select(c => new Vector2(c.Key, c.Value)).ToList();
    }

    public override string getGraphTitle()
    {
        return I18N.GetString("Decoration Rating");
    }

    public override string getYAxisTitle()
    {
        return I18N.GetString("Guest %");
    }

    public override string getXAxisTitle()
    {
        return I18N.GetString("Decoration Rating");
    }
    
    public override List<Vector2> getResults()
    {
        return decorationRatings;
    }
}

public class HungerResult : GraphResult
{
    [Serialized] public List<Vector2> guestsHunger = new List<Vector2>();

    public override void calculate(float reach)
    {
        Dictionary<int, float> ratingMap = new Dictionary<int, float>();
        for (int i = 0; i < 10; i++)
        {
            ratingMap.Add(i, 0);
        }
        
        var population = getPopulation(reach);
        int sampleSize = population.Count;

        foreach (Guest guest in population)
        {
            // Hunger is scaled by 100 like the ratings; anything that lands outside 0..9 after
            // scaling is clamped to the end buckets.
            float rating = guest.Hunger;

            int minimum = Mathf.Clamp(Mathf.FloorToInt(((rating * 100) - (spread / 2) + RandomGenerator.Instance().Range(-fuzzyRange, 0) + skew) / 10), 0, 9);
            int maximum = Mathf.Clamp(Mathf.FloorToInt(((rating * 100) + (spread / 2) + RandomGenerator.Instance().Range(0, fuzzyRange) + skew) / 10), 0, 9);
            
            for (int i = minimum; i <= maximum; i++)
            {
                ratingMap[i] += (1f / (maximum - minimum + 1) / sampleSize) * 100;
            }
        }

        guestsHunger = ratingMap.Select(c => new Vector2(c.Key, c.Value)).ToList();
    }

    public override string getGraphTitle()
    {
        return I18N.GetString("Guest Hunger");
    }

    public override string getYAxisTitle()
    {
        return I18N.GetString("Guest %");
    }

    public override string getXAxisTitle()
    {
        return I18N.GetString("Guest Hunger");
    }
    
    public override List<Vector2> getResults()
    {
        return guestsHunger;
    }
}

public class IntensityDistributionResult : GraphResult
{
    [Serialized] public List<Vector2> intensityPreference = new List<Vector2>();
    
    public IntensityDistributionResult()
    {
        // Runs after the base field initializers, so these narrower values replace spread 2 and
        // fuzzyRange 15 for this graph.
        spread = 0.5f;
        fuzzyRange = 5f;
    }
    
    public override void calculate(float reach)
    {
        Dictionary<int, float> ratingMap = new Dictionary<int, float>();
        for (int i = 0; i < 10; i++)
        {
            ratingMap.Add(i, 0);
        }
        
        var population = getPopulation(reach);
        int sampleSize = population.Count;

        foreach (var g in population)
        {
            // The range runs from the guest's minimum to maximum intensity, and RoundToInt is
            // used. Example: MinIntensity 0.3, MaxIntensity 0.6, skew 0 and fuzz -2 and +4 give
            // minimum = round(2.775) = 3 and maximum = round(6.425) = 6. The guest then adds 25 /
            // sampleSize to each of buckets 3 to 6. If minimum ends above maximum, the loop is
            // skipped and that guest adds nothing.
            int minimum = Mathf.Clamp(Mathf.RoundToInt(((g.MinIntensity * 100) - (spread / 2) + RandomGenerator.Instance().Range(-fuzzyRange, 0) + skew) / 10), 0, 9);
            int maximum = Mathf.Clamp(Mathf.RoundToInt(((g.MaxIntensity * 100) + (spread / 2) + RandomGenerator.Instance().Range(0, fuzzyRange) + skew) / 10), 0, 9);
            
            for (int i = minimum; i <= maximum; i++)
            {
                ratingMap[i] += (1f / (maximum - minimum + 1) / sampleSize) * 100;
            }
        }

        intensityPreference = ratingMap.Select(c => new Vector2(c.Key, c.Value)).ToList();
    }

    public override string getGraphTitle()
    {
        return I18N.GetString("Guest Intensity Preference");
    }

    public override string getYAxisTitle()
    {
        return I18N.GetString("Guest %");
    }

    public override string getXAxisTitle()
    {
        return I18N.GetString("Guest Intensity Preference");
    }
    
    public override List<Vector2> getResults()
    {
        return intensityPreference;
    }

    public override string formatXAxisLabel(int value)
    {
        // Plain bucket index without the percent sign.
        return value.ToString();
    }
}

public class PriceResult : GraphResult
{
    [Serialized] public List<Vector2> priceRatings = new List<Vector2>();

    public override void calculate(float reach)
    {
        Dictionary<int, float> ratingMap = new Dictionary<int, float>();
        for (int i = 0; i < 10; i++)
        {
            ratingMap.Add(i, 0);
        }
        
        var population = getPopulation(reach);
        int sampleSize = population.Count;

        foreach (Guest guest in population)
        {
            // Same bucketing as CleanlinessResult, applied to the price satisfaction rating.
            float rating = guest.getPriceSatisfactionRating();
            
            int minimum = Mathf.Clamp(Mathf.FloorToInt(((rating * 100) - (spread / 2) + RandomGenerator.Instance().Range(-fuzzyRange, 0) + skew) / 10), 0, 9);
            int maximum = Mathf.Clamp(Mathf.FloorToInt(((rating * 100) + (spread / 2) + RandomGenerator.Instance().Range(0, fuzzyRange) + skew) / 10), 0, 9);
            
            for (int i = minimum; i <= maximum; i++)
            {
                ratingMap[i] += (1f / (maximum - minimum + 1) / sampleSize) * 100;
            }
        }

        priceRatings = ratingMap.Select(c => new Vector2(c.Key, c.Value)).ToList();
    }

    public override string getGraphTitle()
    {
        return I18N.GetString("Price Rating");
    }

    public override string getYAxisTitle()
    {
        return I18N.GetString("Guest %");
    }

    public override string getXAxisTitle()
    {
        return I18N.GetString("Price Rating");
    }
    
    public override List<Vector2> getResults()
    {
        return priceRatings;
    }
}

public class SatisfactionResult : GraphResult
{
    [Serialized] public List<Vector2> satisfactionRatings = new List<Vector2>();

    public override void calculate(float reach)
    {
        Dictionary<int, float> ratingMap = new Dictionary<int, float>();
        for (int i = 0; i < 10; i++)
        {
            ratingMap.Add(i, 0);
        }
        
        var population = getPopulation(reach);
        int sampleSize = population.Count;

        foreach (Guest guest in population)
        {
            // Unweighted mean of three ratings; for example, 0.9, 0.6 and 0.3 give 0.6, which is
            // then bucketed like any single rating.
            float rating = (guest.getPriceSatisfactionRating() + guest.getCleanlinessRating() + guest.getExperiencesRating()) / 3f;

            int minimum = Mathf.Clamp(Mathf.FloorToInt(((rating * 100) - (spread / 2) + RandomGenerator.Instance().Range(-fuzzyRange, 0) + skew) / 10), 0, 9);
            int maximum = Mathf.Clamp(Mathf.FloorToInt(((rating * 100) + (spread / 2) + RandomGenerator.Instance().Range(0, fuzzyRange) + skew) / 10), 0, 9);
            
            for (int i = minimum; i <= maximum; i++)
            {
                ratingMap[i] += (1f / (maximum - minimum + 1) / sampleSize) * 100;
            }
        }

        satisfactionRatings = ratingMap.Select(c => new Vector2(c.Key, c.Value)).ToList();
    }

    public override string getGraphTitle()
    {
        return I18N.GetString("Guest Satisfaction Rate");
    }

    public override string getYAxisTitle()
    {
        return I18N.GetString("Guest %");
    }

    public override string getXAxisTitle()
    {
        return I18N.GetString("Guest Satisfaction Rate");
    }
    
    public override List<Vector2> getResults()
    {
        return satisfactionRatings;
    }
}

public class ThirstResult : GraphResult
{
    [Serialized] public List<Vector2> gueststhirst = new List<Vector2>();

    public override void calculate(float reach)
    {
        Dictionary<int, float> ratingMap = new Dictionary<int, float>();
        for (int i = 0; i < 10; i++)
        {
            ratingMap.Add(i, 0);
        }
        
        var population = getPopulation(reach);
        int sampleSize = population.Count;

        foreach (Guest guest in population)
        {
            // Thirst goes through the same scaling and clamping as Hunger.
            float rating = guest.Thirst;

            int minimum = Mathf.Clamp(Mathf.FloorToInt(((rating * 100) - (spread / 2) + RandomGenerator.Instance().Range(-fuzzyRange, 0) + skew) / 10), 0, 9);
            int maximum = Mathf.Clamp(Mathf.FloorToInt(((rating * 100) + (spread / 2) + RandomGenerator.Instance().Range(0, fuzzyRange) + skew) / 10), 0, 9);
            
            for (int i = minimum; i <= maximum; i++)
            {
                ratingMap[i] += (1f / (maximum - minimum + 1) / sampleSize) * 100;
            }
        }

        gueststhirst = ratingMap.Select(c => new Vector2(c.Key, c.Value)).ToList();
    }

    public override string getGraphTitle()
    {
        return I18N.GetString("Guest Thirst");
    }

    public override string getYAxisTitle()
    {
        return I18N.GetString("Guest %");
    }

    public override string getXAxisTitle()
    {
        return I18N.GetString("Guest Thirst");
    }
    
    public override List<Vector2> getResults()
    {
        return gueststhirst;
    }
}

public class ThoughtsResult : SerializedRawObject
{
    /// <summary>
    /// Rebuilt on each access by pairing thoughts[i] with counts[i]. It needs calculate to have run
    /// or the arrays to have been loaded, since counts starts null.
    /// </summary>
    public List<KeyValuePair<string,int>> thoughtResults
    {
        get
        {
            List<KeyValuePair<string, int>> results = new List<KeyValuePair<string, int>>();
            for (var i = 0; i < counts.Length; i++)
            {
                results.Add(new KeyValuePair<string, int>(thoughts[i], counts[i]));
            }

            return results;
        }
    }

    /// <summary>
    /// Stored as two parallel arrays of equal length; index i in one matches index i in the other.
    /// </summary>
    [Serialized] private int[] counts;
    [Serialized] private string[] thoughts;

    public void calculate(float reach)
    {
        var dict = new Dictionary<string, int>();
        
        // Same reach sampling as getPopulation, but not materialized; each guest is drawn once
        // during the single foreach. Every thought entry is counted, so a guest holding the same
        // text twice adds two.
        var guests = GameController.Instance.park.getGuests().Where(g => RandomGenerator.Instance().value > 1f - reach);

        foreach (var guest in guests)
        {
            foreach (var thought in guest.thoughts)
            {
                // Keyed by exact text, so thoughts that differ in any character are counted
                // separately.
                if (!dict.ContainsKey(thought.text)) dict.Add(thought.text, 0);
                dict[thought.text]++;
            }
        }

        // Both arrays are sized from the dictionary and stay the same length; an empty sample
        // gives two empty arrays.
        counts = new int[dict.Count];
        thoughts = new string[dict.Count];

        int index = 0;
        foreach (KeyValuePair<string,int> kvp in dict)
        {
            thoughts[index] = kvp.Key;
            counts[index] = kvp.Value;

            index++;
        }
    }
}

public class VandalismResult : GraphResult
{
    [Serialized] public List<Vector2> vandalismRatings = new List<Vector2>();

    public override void calculate(float reach)
    {
        Dictionary<int, float> ratingMap = new Dictionary<int, float>();
        for (int i = 0; i < 10; i++)
        {
            ratingMap.Add(i, 0);
        }

        var population = getPopulation(reach);
        int sampleSize = population.Count;
        
        foreach (Guest guest in population)
        {
            // vandalismRunningAverage is bucketed like a rating.
            float rating = guest.vandalismRunningAverage;
            
            int minimum = Mathf.Clamp(Mathf.FloorToInt(((rating * 100) - (spread / 2) + RandomGenerator.Instance().Range(-fuzzyRange, 0) + skew) / 10), 0, 9);
            int maximum = Mathf.Clamp(Mathf.FloorToInt(((rating * 100) + (spread / 2) + RandomGenerator.Instance().Range(0, fuzzyRange) + skew) / 10), 0, 9);
            
            for (int i = minimum; i <= maximum; i++)
            {
                ratingMap[i] += (1f / (maximum - minimum + 1) / sampleSize) * 100;
            }
        }
        
        vandalismRatings = ratingMap.Select(c => new Vector2(c.Key, c.Value)).ToList();
    }

    public override string getGraphTitle()
    {
        return I18N.GetString("Vandalism Encountered");
    }

    public override string getYAxisTitle()
    {
        return I18N.GetString("Guest %");
    }

    public override string getXAxisTitle()
    {
        return I18N.GetString("Vandalism Encountered");
    }
    
    public override List<Vector2> getResults()
    {
        return vandalismRatings;
    }
}
