/*
 * Plain container for the settings used to build a segment, with bitmask helpers for special flags
 * and bookkeeping for the special-settings UIs loaded for it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TrackSegmentSettings
{
    public TrackSegment4.SpecialFlags special;
    public float curveAngle;
    public float deltaHeight;
    public float deltaRotation;
    public int deltaDirectionAngle;

    public float segmentWidth;

    public int size = 1;

    public TrackSegment4 segmentPrefab;


    public bool hasSpecialFlag(TrackSegment4.SpecialFlags checkedFlag)
    {

        // True when any bit of checkedFlag is set.
        return (special & checkedFlag) > 0;
    }

    public void setSpecialFlag(TrackSegment4.SpecialFlags checkedFlag, bool value)
    {
        if (value)
        {
            special |= checkedFlag;
        }
        else
        {
            // Clearing removes every bit of checkedFlag and leaves the other flags untouched.
            special &= ~checkedFlag;
        }
    }

    // Additional SegmentSettingsUI loaded by special segment settings
    public SpecialSegmentSettings specialSegmentSettings;
    public Type specialSegmentSettingsUIsLoadedForType;
    public List<SegmentSettingsUI> specialSegmentSettingsUIs = new List<SegmentSettingsUI>();
    public int specialSegmentSettingsUIsLoadedForSpecials = -1;
    public int specialSegmentSettingsUIsLoadedForIndex = -1;
}
