/*
 * Singleton asset of debug toggles for reopening saves, weather, debug UI, store integrations,
 * instancing, UI scaling and mod loading. NonSerialized keeps every toggle out of the asset data,
 * so each one starts from its field initializer when the instance is created.
 */
using System;
using UnityEngine;

public class DebugPreferences : ScriptableSingleton<DebugPreferences>
{
    [NonSerialized]
    [Header("Savegames")]
    public string lastOpenedSaveLocation;
    [NonSerialized]
    public bool reopenLastSaveOnEnteringPlaymode;
    [NonSerialized]
    [Header("Misc")]
    public bool disableWeather;
    [NonSerialized]
    public bool drawDebugUI;

    [NonSerialized]
    [Header("Store integrations")]
    public bool enableSteamIntegration = true;
    [NonSerialized]
    public bool enableSteamSynchronization = true;
    [NonSerialized]
    public bool enableGOGIntegration = true;
    [NonSerialized]
    public bool enableDiscordIntegration = true;
    [NonSerialized]
    public bool enableChunkedInstancing = true;
    [NonSerialized]
    public bool scaleUI = true;
    [NonSerialized]
    public bool loadMods = true;
}
