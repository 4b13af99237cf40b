using System;

/// <summary>
/// Names picked at random, each weighted by probability, using ascending cumulative sums.
/// </summary>
public class NameList : UnityEngine.ScriptableObject
{
    /// <summary>
    /// Must match probabilitySums in length and order; setValues does not check this.
    /// </summary>
    [UnityEngine.SerializeField] private string[] names;

    //the sum of the probabilities of this name and all the names with higher probability than this name.
    [UnityEngine.SerializeField] private float[] probabilitySums;

    public void setValues(string[] names, float[] probabilitySums)
    {
        this.names = names;
        this.probabilitySums = probabilitySums;
    }

    public string getRandom()
    {
        return getName(RandomGenerator.Instance().Range(0f, getMaxProbabilityValue()));
    }

    public string getName(float probabilityValue)
    {
        // BinarySearch needs probabilitySums in ascending order; on a miss it returns the
        // complement of the next larger index.
        int index = Array.BinarySearch(probabilitySums, probabilityValue);

        if (index < 0)
        {
            // A value above a sum and up to the next belongs to the next name, e.g. sums {1,3,6} and
            // value 4 give insertion index 2, the name whose sum is 6.
            index = ~index;
        }

        return names[index];
    }

    public float getMaxProbabilityValue()
    {
        // Throws on an empty array; assumes the last cumulative sum is the total.
        return probabilitySums[probabilitySums.Length - 1];
    }
}
