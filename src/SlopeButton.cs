/*
 * Serializable pairing of a slope height change with its toggle and tooltip.
 */
using System;
using Parkitect.UI;
using UnityEngine;

[Serializable]
public class SlopeButton
{
    public float deltaHeight;
    public TrackBuilderToggle toggle;
    public UITooltip tooltip;
}
