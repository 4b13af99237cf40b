/*
 * Works out which store the game was installed from, once, behind a lazily created singleton. A
 * first line in the "origin" file that exactly matches an enum name wins. If the result is still
 * Unknown, an initialized Steam client gives Steam, and a signed-in GOG Galaxy session gives GOG.
 */
using System;
using System.IO;
using Parkitect.GOG;
using UnityEngine;

public class StorePlatform
{
    public enum Platform
    {
        Unknown,
        Humble,
        Steam,
        GOG,
        Epic,
    }

    public Platform current { get; private set; }

    private static StorePlatform __instance = null;
    public static StorePlatform Instance { get {
            if (__instance == null)
            {
                __instance = new StorePlatform();
            }

            return __instance;
        } 
    }
    
    private StorePlatform()
    {
        string originPath = Application.dataPath + "/origin";

        if (File.Exists(originPath))
        {
            using (StreamReader sr = new StreamReader(originPath))
            {
                string platformLine = sr.ReadLine();
                
                // Enum.IsDefined is case-sensitive, so "steam" would not match; a line reading
                // "Unknown" is accepted but still falls through to the client checks below.
                if (platformLine != null && Enum.IsDefined(typeof(Platform), platformLine))
                { 
                    current = (Platform) Enum.Parse(typeof(Platform), platformLine); 
                }
                sr.Close();
            }
        }

        // current starts as Unknown, the enum's default, so this also covers a missing or
        // unreadable origin file.
        if (current == Platform.Unknown)
        {
            if (SteamManager.Initialized)
            {
                current = Platform.Steam;
            }
            else if (GogGalaxyManager.Initialized && GogGalaxyManager.Instance.IsSignedIn())
            {
                current = Platform.GOG;
            }            
        }
    }
}
