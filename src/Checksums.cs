using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

/// <summary>
/// Sums and hashes of the simulation's state at one network tick. Every machine builds them the
/// same way, so any difference between two machines shows a desync and names the part that
/// differs.
/// </summary>
[Serializable]
[CommandData]
public struct Checksums
{
    public float peoplePositions;
    public float happiness;
    public float tiredness;
    public float hunger;
    public float thirst;
    public float immersion;
    public int behaviour;
    public int itemInHand;
    public float guestPriceSatisfaction;
    public int guestUmbrellaOpened;
    public float rideDuration;
    public float rideExcitement;
    public float rideIntensity;
    public float rideNausea;
    public float rideDecoScore;
    public float rideRainProtection;
    public float trainPositions;
    public float trackSegmentLengths;
    public double gravitationValues;
    public float boatPositions;
    public int boatRotations;
    public int stationControllerStates;
    public float pathDecoScore;
    public int pathDirt;
    public int pathSolidCovers;
    public int guestsHeadingForRides;
    public float ratingPriceSatisfaction;
    public float ratingExperiences;
    public float ratingDecoration;
    public float ratingCleanliness;
    public int logicTickCount;
    public int networkTickCount;
    public double parkTime;
    public double money;
    public uint objectID;
    public int objectIDHash;
    public ulong randomGeneratorMainA;
    public ulong randomGeneratorMainB;
    public int randomGeneratorMainCallerHashCode;
    public int randomGeneratorMainRandomMethodCalls;
    public ulong randomGeneratorAIA;
    public ulong randomGeneratorAIB;
    public int randomGeneratorAICallerHashCode;
    public int randomGeneratorAIRandomMethodCalls;
    public ulong randomGeneratorPathfindingA;
    public ulong randomGeneratorPathfindingB;
    public int randomGeneratorPathfindingCallerHashCode;
    public int randomGeneratorPathfindingRandomMethodCalls;
    public int navmesh;
    public int paymentProcessorAccumulatedDebt;

    private static readonly FieldInfo[] fields = typeof(Checksums).GetFields(BindingFlags.Public | BindingFlags.Instance);

    /// <summary>
    /// One number for all parts, sent with every network tick.
    /// </summary>
    public int getCombinedChecksum()
    {
        int combined = 17;
        foreach (FieldInfo field in fields)
        {
            combined = (combined * 397) ^ field.GetValue(this).GetHashCode();
        }

        return combined;
    }

    /// <summary>
    /// True when every part matches; otherwise difference lists each differing part with both
    /// values, and the names of those parts are added to differingParts.
    /// </summary>
    public bool compare(Checksums other, out string difference, List<string> differingParts = null)
    {
        StringBuilder builder = new StringBuilder();
        foreach (FieldInfo field in fields)
        {
            object value = field.GetValue(this);
            object otherValue = field.GetValue(other);
            if (!value.Equals(otherValue))
            {
                builder.AppendLine(field.Name + ": " + value + " != " + otherValue);
                differingParts?.Add(field.Name);
            }
        }

        difference = builder.ToString();
        return builder.Length == 0;
    }

    /// <summary>
    /// Every part with its value, one a line.
    /// </summary>
    public string output()
    {
        StringBuilder builder = new StringBuilder();
        foreach (FieldInfo field in fields)
        {
            builder.AppendLine(field.Name + ": " + field.GetValue(this));
        }

        return builder.ToString();
    }
}
