using System;

public static class RandomExtensions
{
    /// <summary>
    /// A float from min (inclusive) to max (exclusive), e.g. NextFloat(0.5f, 1f) for a value in
    /// the upper half.
    /// </summary>
    public static float NextFloat(this Random random, float min, float max)
    {
        return min + (float)random.NextDouble() * (max - min);
    }
}
