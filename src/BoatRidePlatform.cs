/*
 * Builds one tile of boat-ride platform. On setup it registers four visibility-grid cells at the
 * tile's quarter points, so that deco score changes reach the owning BoatRide, and on kill it
 * unregisters and drops them. When decorators are spawned, it rebuilds the handrails along both
 * sides and, if an end prefab is set, at the front and back. It leaves out any rail whose
 * neighbouring block is an entrance, exit or another platform. spawnSupport is the shared helper
 * subclasses call to drop pillars from the platform's underside to the ground.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatRidePlatform : AttractionPlatform
{
    /// <summary>
    /// Every rail and rail end spawned by spawnHandrail. spawnHandrails destroys and empties it
    /// before building new ones, so a rebuild does not stack duplicates.
    /// </summary>
    protected List<GameObject> handrails = new List<GameObject>();

    public float handrailOffset = 0.5f;
    public float handrailEndOffset = 0.5f;
    public float handrailEndOffsetSide = 0.25f;
    public GameObject supportPillarGO;
    public GameObject handrailGO;
    public GameObject handrailEndGO;
    /// <summary>
    /// The cells created in Initialize, kept so onKill can remove the same listeners that were
    /// added.
    /// </summary>
    [System.NonSerialized] public readonly List<VisibilityGridCell> decoScoreTrackers = new List<VisibilityGridCell>();

    public override void Initialize()
    {
        base.Initialize();

        // Previews and platforms already killed get no trackers, which matches the check in
        // onKill.
        if (!isPreview && !hasBeenKilled)
        {
            // Four points at the quarter marks of the tile's x and z extent; the y given here is
            // replaced in addDecoScoreTracker.
            addDecoScoreTracker(tilePosition + new Vector3(.25f, .25f, .25f));
            addDecoScoreTracker(tilePosition + new Vector3(.25f, .25f, .75f));
            addDecoScoreTracker(tilePosition + new Vector3(.75f, .25f, .25f));
            addDecoScoreTracker(tilePosition + new Vector3(.75f, .25f, .75f));
        }
    }

    protected override void onKill()
    {
        base.onKill();

        // Trackers exist only if Initialize ran on a non-preview platform, so only then are there
        // listeners to remove.
        if (!isPreview && hasBeenInitialized)
        {
            foreach (VisibilityGridCell decoTracker in decoScoreTrackers)
            {
                gameController.park.visibilityGrid.removeScoreChangedListener(decoTracker, this, onDecoScoreChanged);
            }
            decoScoreTrackers.Clear();
        }
    }

    private void addDecoScoreTracker(Vector3 worldPosition)
    {
        // Places the tracker relative to the platform's underside: the bottom plus .25 is floored
        // to a step of .5, and .25 is added back. If floorToNearest rounds down to a multiple, a
        // bottom side at 1.1 gives 1.35, then 1.0, then 1.25.
        worldPosition.y = MathUtility.floorToNearest(getBottomSideY(worldPosition) + .25f, .5f) + .25f;
        VisibilityGridCell decoTracker = new VisibilityGridCell(worldPosition);
        // The add is done under a lock on the list itself.
        lock (decoScoreTrackers)
        {
            decoScoreTrackers.Add(decoTracker);
        }
        gameController.park.visibilityGrid.addScoreChangedListener(decoTracker, this, onDecoScoreChanged);
    }

    /// <summary>
    /// Any of the trackers lands here, and the cell is not passed on. The attraction is cast to
    /// BoatRide, which throws if it is another type.
    /// </summary>
    private void onDecoScoreChanged(VisibilityGridCell cell)
    {
        ((BoatRide)attraction).onDecoScoreChanged();
    }

    protected override void spawnDecorators()
    {
        base.spawnDecorators();

        spawnHandrails();
    }

    private void spawnHandrails()
    {
        foreach (GameObject handrail in handrails)
        {
            DestroyPart(handrail);
        }
        handrails.Clear();

        // One call per side, each placing a side rail and, when an end prefab is set, end pieces
        // offset toward that side.
        spawnHandrail(transform.right);
        spawnHandrail(-transform.right);
    }

    protected void spawnSupport(LandPatch landPatch, Vector3 position)
    {
        position.y = getBottomSideY(position);

        Vector3 groundPosition = landPatch.getPoint(position);

        // A gap of 0.25 or less between underside and ground gets no pillar; e.g. an underside at
        // 1.0 over ground at 0.8 leaves 0.2 and returns.
        if (position.y - groundPosition.y <= 0.25f)
        {
            return;
        }

        if (supports == null)
        {
            supports = new List<Support>();
        }

        SupportPillar pillar = Instantiate(getSupportPrefab()).GetComponent<SupportPillar>();
        pillar.serializedMonoBehaviour = this;
        pillar.transform.parent = transform;
        pillar.transform.position = position;
        pillar.setBottom(groundPosition);
        pillar.Initialize();

        if (isPreview)
        {
            // Preview platforms pass their layer down to the pillar and all of its children.
            pillar.gameObject.SetLayerRecursively(gameObject.layer);
        }

        supports.Add(pillar);
    }

    protected override GameObject getSupportPrefab()
    {
        return supportPillarGO;
    }

    private void spawnHandrail(Vector3 direction)
    {
        Block nextBlock = blockData.getBlock(transform.position + direction);
        // A side rail is built only where the block one unit out on that side is empty or is not
        // an entrance, exit or platform, so joined platforms and entrances or exits stay open.
        if (nextBlock == null || !(nextBlock is Entrance || nextBlock is Exit || nextBlock is AttractionPlatform))
        {
            GameObject handrail = Instantiate(handrailGO);
            handrail.transform.parent = transform;
            // The rail sits handrailOffset out from the centre at the platform's top height and
            // faces back inward.
            handrail.transform.position = transform.position + direction * handrailOffset + Vector3.up * getLocalTopSideY(Vector3.zero);
            handrail.transform.forward = -direction;
            handrails.Add(handrail);
        }

        if (handrailEndGO != null)
        {
            // The ends check the neighbours ahead and behind. Because this runs once per side,
            // each open end gets a piece on both the left and the right.
            nextBlock = blockData.getBlock(transform.position + transform.forward);
            if (nextBlock == null || !(nextBlock is Entrance || nextBlock is Exit || nextBlock is AttractionPlatform))
            {
                GameObject handrailEnd = Instantiate(handrailEndGO);
                handrailEnd.transform.parent = transform;
                handrailEnd.transform.position = transform.position + direction * handrailEndOffsetSide + transform.forward * handrailEndOffset + Vector3.up * getLocalTopSideY(Vector3.zero);
                // The front end piece faces backward and the rear one faces forward, both toward
                // the tile centre.
                handrailEnd.transform.forward = -transform.forward;
                handrails.Add(handrailEnd);
            }

            nextBlock = blockData.getBlock(transform.position - transform.forward);
            if (nextBlock == null || !(nextBlock is Entrance || nextBlock is Exit || nextBlock is AttractionPlatform))
            {
                GameObject handrailEnd = Instantiate(handrailEndGO);
                handrailEnd.transform.parent = transform;
                handrailEnd.transform.position = transform.position + direction * handrailEndOffsetSide - transform.forward * handrailEndOffset + Vector3.up * getLocalTopSideY(Vector3.zero);
                handrailEnd.transform.forward = transform.forward;
                handrails.Add(handrailEnd);
            }
        }
    }
}
