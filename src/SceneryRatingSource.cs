/*
 * A hidden scenery deco that contributes its fixed score to the visual rating. Players cannot
 * select, destroy or pick it, and its mesh is shown only in the scenario editor.
 */
using UnityEngine;

public class SceneryRatingSource : Deco {
    /// <summary>
    /// The score reported by getVisualScore. It stays -1 unless it is set on the instance.
    /// </summary>
    public float score = -1f;

    public override void Initialize() {
        base.Initialize();
        if (!GameController.Instance.isInScenarioEditor) {
            GetComponent<MeshRenderer>().enabled = false;
        }
        
        setCanBeDestroyedByPlayer(false);
    }

    public override bool canBeSelected() {
        return false;
    }

    public override VisualScoreInfo getVisualScore() {
        return new VisualScoreInfo(score, getReferenceName(), 1000f);
    }
    
    public override bool isAvailable() {
        return false;
    }
}
