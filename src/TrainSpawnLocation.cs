/*
 * Collects the bounds and lengths of one track block where a train may spawn, then derives its
 * usable length and the longest train it fits. The caller creates it with the start index, then
 * sets the block end, lengths, offsets and caps before calling the getters. Lengths are summed
 * across calls, and the train-length cap only shrinks.
 */
using UnityEngine;

public class TrainSpawnLocation
{
    public bool isStation;

    public bool isReversingTrain;

    public bool isReversingTrainAtSpawn;

    public bool spawnReversed;

    // Total length of all TrackPieces in the block
    private float length;

    // Length added to the block when it is not a station
    private float distanceToPreviousSpawnLocation;

    private int blockStartIndex;

    private int blockEndIndex;

    private int blockEndT;

    // Subtracted from the block end for calculations
    private float blockStartOffset = 0.001f;

    // Shortens the block length for calculations
    private float blockLengthOffset = 0.001f;

    // The maximum length any train can be
    private float maxTrainLength = float.MaxValue;

    public TrainSpawnLocation(int blockStartIndex)
    {
        this.blockStartIndex = blockStartIndex;
    }
    public void updateBlockEnd(int blockEndT, int blockEndIndex)
    {
        this.blockEndT = blockEndT;
        this.blockEndIndex = blockEndIndex;
    }

    public void updateMaxTrainLength(float maxLength)
    {
        // The cap starts at float.MaxValue, so the first call sets it and later calls can only
        // lower it.
        maxTrainLength = Mathf.Min(maxLength, maxTrainLength);
    }

    public void setBlockStartOffset(float blockStartOffset)
    {
        // Clamped so the offset never drops below its 0.001 default.
        this.blockStartOffset = Mathf.Max(blockStartOffset, 0.001f);
    }

    public void setBlockLengthOffset(float blockLengthOffset)
    {
        this.blockLengthOffset = Mathf.Max(blockLengthOffset, 0.001f);
    }
    public void addLength(float deltaLength)
    {
        length += deltaLength;
    }

    public void addDistanceToPreviousSpawnLocation(float deltaLength)
    {
        distanceToPreviousSpawnLocation += deltaLength;
    }

    public float getBlockEndT()
    {
        // The int end is pulled back slightly, e.g. 3 becomes 2.999.
        return blockEndT - blockStartOffset;
    }

    public int getBlockEndIndex()
    {
        return blockEndIndex;
    }

    public int getBlockStartIndex()
    {
        return blockStartIndex;
    }

    public float getMaxTrainLength()
    {
        // With no cap set, a length of 10 and the default offset give 9.999.
        return Mathf.Min(maxTrainLength, getLength());
    }

    public float getLength()
    {
        float actualLength = length - blockLengthOffset;
        if (!isStation)
        {
            // Only non-station blocks include the distance back to the previous spawn location.
            actualLength += distanceToPreviousSpawnLocation;
        }
        return actualLength;
    }
}
