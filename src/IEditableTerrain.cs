/*
 * Exposes a terrain collection and the color that goes with it.
 */
using UnityEngine;

public interface IEditableTerrain
{
    TerrainCollection terrain { get; }

    Color color { get; }
}
