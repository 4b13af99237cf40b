/*
 * Implements a platform block that belongs to an attraction. It cannot be destroyed or refunded,
 * and a live platform whose attraction no longer exists removes itself during Initialize. It
 * defers selection, the info window, context clicks and the root object to its attraction.
 * Movement leads only to entrances, exits or platforms of the same attraction, and guests may
 * wander onto it only from another platform. Its top surface is a flat height used for standing.
 */
using UnityEngine;

public class AttractionPlatform : Block
{
    [SerializeField] public float platformHeight = 0.35f;
    //How many units until the platform the ramp has to have 
    public float platformRampWaypointOffset = 0.0f;

    public GameObject platformRampGO;
    
    public Attraction attraction { get; set; }

    protected override void Awake()
    {
        base.Awake();
        setCanBeDestroyed(false);
        canBeRefunded = false;
    }

    public override void Initialize()
    {
        // Previews and blueprints are never saved.
        dontSerialize = isPreview || isBlueprint;

        // This runs before base.Initialize, so an orphaned live platform is killed without ever
        // being initialized.
        if (!isPreview && !isBlueprint && !SerializedMonoBehaviour.exists(attraction))
        {
            Kill();
            return;
        }
        
        base.Initialize();
    }

    public override SerializedMonoBehaviour getRootObject(ObjectSelectionTool.SelectionType selectionType)
    {
        if (attraction == null) return null;

        return attraction.getRootObject(selectionType);
    }

    protected override bool canMoveFromThisTo(Block otherBlock, Vector3 forward)
    {
        if (!base.canMoveFromThisTo(otherBlock, forward)) return false;
        
        // && binds tighter than ||, so each type test is paired with its own attraction check. A
        // target passes only if it is an EntranceExit or AttractionPlatform of this same
        // attraction, and only after the base check has passed.
        return otherBlock is EntranceExit && (otherBlock as EntranceExit).attraction == attraction
               || otherBlock is AttractionPlatform && (otherBlock as AttractionPlatform).attraction == attraction;
    }

    public override bool enforceGuestYPosition()
    {
        return false;
    }

    public override bool canPathThrough()
    {
        return false;
    }

    protected override bool canBeSplitByWalls()
    {
        return false;
    }

    public override bool canBeSelected()
    {
        if (attraction == null) return base.canBeSelected();

        return attraction.canBeSelected();
    }

    public override bool canBeWanderedOn(Block fromBlock, Person byPerson)
    {
        // Wandering is refused when arriving from any block that is not a platform, even if the
        // base rule allows it.
        return fromBlock is AttractionPlatform && base.canBeWanderedOn(fromBlock, byPerson);
    }

    public virtual StationController getStationController()
    {
        // Takes the first station controller the attraction reports; a platform has no way to pick
        // any other.
        return attraction.getStationControllers()[0];
    }

    public override bool onOpenInfoWindow()
    {
        attraction.onOpenInfoWindow();

        return true;
    }

    public override void onContextClick(bool isInBuildingTool)
    {
        attraction.onContextClick(isInBuildingTool);
    }

    public override float getLocalTopSideY(Vector3 atLocalPosition)
    {
        // The height is the same at every point of the platform, whatever the position passed in.
        return platformHeight;
    }

    public override string getDebugInfo()
    {
        string debugInfo = base.getDebugInfo();
        if (getStationController() == null)
        {
            debugInfo += "\n\nNo StationController!";
        }

        return debugInfo;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        
        //Draw platform outline
        Gizmos.DrawLine(transform.position + transform.right * 0.5f + transform.up * platformHeight,transform.position - transform.right * 0.5f + transform.up * platformHeight);
        
        // Each ramp guide runs from a platform edge at platformHeight down to the block's base
        // height, platformRampWaypointOffset further out. With an offset of 0.5, it goes from
        // (0.5, 0.35) to (1.0, 0) in local right/up terms.
        Gizmos.DrawLine(transform.position + transform.right * 0.5f + transform.up * platformHeight,transform.position + transform.right * (0.5f + platformRampWaypointOffset));
        Gizmos.DrawLine(transform.position - transform.right * 0.5f + transform.up * platformHeight,transform.position - transform.right * (0.5f + platformRampWaypointOffset));
        
    }
}
