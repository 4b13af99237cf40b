/*
 * Serializable pairing of a curve angle with the track-builder toggle for it.
 */
using System;
using Parkitect.UI;
using UnityEngine;

[Serializable]
public class CurveButton
{
    public int angle;
    public TrackBuilderToggle toggle;
}
