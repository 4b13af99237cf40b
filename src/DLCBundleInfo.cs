/*
 * Asset holding a DLC's identifier, its audio mixer and a build number string.
 */
using UnityEngine;
using UnityEngine.Audio;

public class DLCBundleInfo : ScriptableObject
{
    public DLC_ID dlcID;
    public AudioMixer audioMixer;
    public string buildNumber;
}
