using System;
using System.IO;
using System.Linq;
using System.Reflection;

/// <summary>
/// A fresh engine base folder for one test, holding the install's built-in folders as the start makes them, and the
/// player's folder beside it. The campaign progress and the savegame and blueprint lists are made once a run, for the
/// folder of the time: they are forgotten on the way in and out, so the next use makes them anew, as a new start does.
/// Dispose puts it all back, also when the test fails.
/// </summary>
public sealed class InstallFolder : IDisposable
{
    public readonly string path;
    private readonly string baseFolder = StandIn.EngineLoop.BaseFolder;

    public InstallFolder(string name)
    {
        path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), name + "-" + System.IO.Path.GetRandomFileName());
        StandIn.EngineLoop.BaseFolder = System.IO.Path.Combine(path, "engine");
        // What -savedatafolder=DIR sets; the test host's own command line can't carry it.
        FilePaths.overrideBasePath = path;
        forgetFileLists();
        FirstScene.makeInstallFolders();
    }

    public void Dispose()
    {
        forgetFileLists();
        FilePaths.overrideBasePath = null;
        StandIn.EngineLoop.BaseFolder = baseFolder;
        Directory.Delete(path, true);
    }

    private static void forgetFileLists()
    {
        CampaignProgress.Instance = null;
        foreach (FieldInfo list in typeof(SavegameManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic)
                     .Concat(typeof(BlueprintManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic)))
        {
            list.SetValue(null, null);
        }
    }
}
