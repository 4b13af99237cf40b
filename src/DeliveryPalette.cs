/*
 * Collects the child transforms whose names start with "stack" as crate spots; DeliveriesPad uses
 * four of them per layer.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeliveryPalette: MonoBehaviour
{
    [System.NonSerialized] public List<Transform> attachmentPositions = new List<Transform>();

    private void Awake()
    {
        attachmentPositions = new List<Transform>();
        Utility.recursiveFindTransformsStartingWith("stack", transform, attachmentPositions);
    }
}
