using UnityEngine;

/// <summary>
/// A prefab that AssetManager registers under its reference name, so saves and commands can name it
/// instead of copying it (a fireworks type, a launch visualizer...).
/// </summary>
public abstract class ReferenceableMonoBehaviour : Entity
{
    /// <summary>
    /// The DLC the prefab belongs to; NONE for the base game.
    /// </summary>
    [SerializeField]
    internal DLC_ID dlcID;

    /// <summary>
    /// Owned when its DLC is installed; inside a build challenge everything counts as owned, as
    /// for buildable objects.
    /// </summary>
    internal bool isOwned()
    {
        if (ScriptableSingleton<AssetManager>.Instance.isDLCInstalled(dlcID))
        {
            return true;
        }

        return GameController.Instance?.park != null && GameController.Instance.park.scenario is BuildChallengeScenario;
    }
}
