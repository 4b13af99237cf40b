/*
 * ScriptableSingleton asset holding two build identifier strings, with no behaviour.
 */
using UnityEngine;

public class BuildArtefacts : ScriptableSingleton<BuildArtefacts>
{
    public string buildNumber;
    public string assetBundleBuildNumber;
}
