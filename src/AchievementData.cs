using System;
using UnityEngine;

/// <summary>
/// Display data for one achievement, matched to a tracked achievement by apiName.
/// </summary>
[Serializable]
public class AchievementData
{
    /// <summary>
    /// The name used to access the achievement through the Steam API.
    /// </summary>
    public string apiName;

    /// <summary>
    /// The name that will be visible to the player
    /// </summary>
    public string displayName;

    /// <summary>
    /// Detailed description visible to the player
    /// </summary>
    public string description;

    /// <summary>
    /// Icon displayed if the achievement is granted
    /// </summary>
    public Sprite achievedIcon;

    /// <summary>
    /// Icon displayed if the achievements is not granted
    /// </summary>
    public Sprite unachievedIcon;

    /// <summary>
    /// If the achievement should be hidden in the Steam achievement list
    /// </summary>
    public bool isHidden;
};
