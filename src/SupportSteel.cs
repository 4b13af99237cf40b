/*
 * Places one steel pillar under a track point and builds it. The pillar is either centred (with an
 * optional offset) or pushed sideways by moveDistance, whichever reaches terrain without
 * overlapping a build volume. tryDetermineSupportLocation walks the candidates through
 * tryPlaceSupportAt, which on success stores trueOrigin, bottom and trueBounds. build then reads
 * those fields to place the connectors, top, base and decorators and to extrude the column mesh.
 * registerSupportListeners keeps one listener box per candidate location, spanning from its origin
 * down to the ground. The visibility callbacks rerun the search and rebuild only when the chosen
 * location differs from currentSupportLocation.
 */
using UnityEngine;
using System.Collections.Generic;
using Parkitect;
using static SupportPillar;

public class SupportSteel : SupportTrackedRide, ITerraformListener
{
    /// <summary>
    /// Decorator instantiated repeatedly up the column in build, starting 0.6 above the bottom.
    /// </summary>
    public GameObject supportMiddleGO;
    /// <summary>
    /// Instantiated only for sideways placements, at the pillar top and facing back toward the
    /// track origin.
    /// </summary>
    public GameObject sideConnectorGO;
    public GameObject supportAngledGO;
    public GameObject supportTrackConnectorGO;
    public SupportPartOrientation trackConnectorOrientation;

    [SerializeField]
    protected float middleDecoratorSpacings = 0.0f;

    /// <summary>
    /// INSIDE_CURVE and OUTSIDE_CURVE are resolved against trackShape in
    /// getPreferredSupportLocation.
    /// </summary>
    public enum PreferredSupportLocation
    {
        CENTER,
        LEFT,
        RIGHT,
        INSIDE_CURVE,
        OUTSIDE_CURVE
    }
    /// <summary>
    /// The integer order matters: tryDetermineSupportLocation cycles through it with a modulo, and
    /// listener boxes are stored at the index of their location.
    /// </summary>
    private enum SupportLocation
    {
        CENTER,
        LEFT,
        RIGHT
    }

    public enum SupportShape
    {
        TUBE,
        RECTANGULAR
    }

    public enum SupportPartOrientation
    {
        NORMAL,
        VERTICAL
    }

    [Tooltip("Offsets the origin of the support")]
    public float supportOffset;

    [Tooltip("The distance this support can be moved to the left/right to avoid obstacles")]
    [SerializeField]
    private float moveDistance = 0.6f;

    [SerializeField]
    private bool useTrackConnectorIfMoved = true;

    public SupportPartOrientation supportOffsetOrientation;

    public SupportShape supportShape;

    // Tube
    [OnlyVisibleIf(nameof(supportShape), SupportShape.TUBE)]
    public float tubeRadius = 0.0628f;
    [OnlyVisibleIf(nameof(supportShape), SupportShape.TUBE)]
    public int tubeVertCount = 6;
    [OnlyVisibleIf(nameof(supportShape), SupportShape.TUBE)]
    public bool tubeSmoothFaces = true;

    // Rectangular
    [OnlyVisibleIf(nameof(supportShape), SupportShape.RECTANGULAR)]
    public float rectangleSize = 0.0628f;

    public PreferredSupportLocation preferredLocation = 0;
    private BoundingVolume[] supportLocationListenerBoundingVolumes;

    /// <summary>
    /// Null whenever the last search found nothing; compared against the new result so an unchanged
    /// location does not trigger a rebuild.
    /// </summary>
    private SupportLocation? currentSupportLocation;
    /// <summary>
    /// Written only by a successful tryPlaceSupportAt and read by build, together with trueBounds
    /// and the inherited bottom.
    /// </summary>
    private Vector3 trueOrigin;
    private Bounds trueBounds;

    /// <summary>
    /// Also set by SupportSteelABeams, which skips the search; isVisible hides the support while
    /// this is false.
    /// </summary>
    protected bool foundValidLocation = false;

    protected override void onBecameInvisible(bool collidesWithNewObject)
    {
        base.onBecameInvisible(collidesWithNewObject);

        // A newly colliding object may block the current spot, so the placement is searched again.
        if (collidesWithNewObject && moveDistance != 0)
        {
            tryRebuildAfterVisibilityChange();
        }
    }

    protected override void onBecameVisible(bool collisionsChanged)
    {
        base.onBecameVisible(collisionsChanged);

        if (collisionsChanged && moveDistance != 0)
        {
            tryRebuildAfterVisibilityChange();
        }
    }

    /// <summary>
    /// Reruns the search, which also overwrites trueOrigin, bottom, trueBounds and
    /// foundValidLocation. It rebuilds only on a change, for example from LEFT to RIGHT when LEFT
    /// became blocked, and then hands the new children's bounding volumes to the track segment.
    /// When no location fits, only currentSupportLocation is cleared and the existing geometry
    /// stays.
    /// </summary>
    private void tryRebuildAfterVisibilityChange()
    {
        var preferredSupportLocation = getPreferredSupportLocation();
        SupportLocation validSupportLocation;
        bool isMovedToSide;
        
        if (tryDetermineSupportLocation(preferredSupportLocation, out validSupportLocation, out isMovedToSide))
        {
            if (!currentSupportLocation.HasValue || validSupportLocation != currentSupportLocation.Value)
            {
                rebuild();
                registerBoundingVolumes();
            }
        }
        else
        {
            currentSupportLocation = null;
        }
    }

    private void registerBoundingVolumes()
    {
        BoundingVolume[] bvs = GetComponentsInChildren<BoundingVolume>();
        foreach (BoundingVolume bv in bvs)
        {
            bv.setSerializedMonoBehaviour(trackSegment);
            bv.registerBoundingVolume();
        }
    }

    /// <summary>
    /// Tube diameter or rectangle side; for example the default radius 0.0628 gives 0.1256.
    /// </summary>
    private float getBoundsWidth()
    {
        if(supportShape == SupportShape.RECTANGULAR)
            return rectangleSize;
        return tubeRadius * 2.0f;
    }

    /// <summary>
    /// Any shape other than CURVE_RIGHT is treated as a left curve, so on other shapes INSIDE_CURVE
    /// yields LEFT and OUTSIDE_CURVE yields RIGHT. CENTER is the default.
    /// </summary>
    private SupportLocation getPreferredSupportLocation()
    {
        var preferredLocation = SupportLocation.CENTER;
        if (this.preferredLocation == PreferredSupportLocation.LEFT)
        {
            preferredLocation = SupportLocation.LEFT;
        }
        else if (this.preferredLocation == PreferredSupportLocation.RIGHT)
        {
            preferredLocation = SupportLocation.RIGHT;
        }
        else if (this.preferredLocation == PreferredSupportLocation.INSIDE_CURVE)
        {
            if (trackShape == TrackShape.CURVE_RIGHT)
            {
                preferredLocation = SupportLocation.RIGHT;
            }
            else
            {
                preferredLocation = SupportLocation.LEFT;
            }
        }
        else if (this.preferredLocation == PreferredSupportLocation.OUTSIDE_CURVE)
        {
            if (trackShape == TrackShape.CURVE_RIGHT)
            {
                preferredLocation = SupportLocation.LEFT;
            }
            else
            {
                preferredLocation = SupportLocation.RIGHT;
            }
        }

        return preferredLocation;
    }

    public void onTerraformed()
    {
        // Terrain changes move each candidate's ground point, so the listener boxes are resized.
        registerSupportListeners();
    }

    /// <summary>
    /// Builds a box for each of the three candidate locations, from its origin down to the ground.
    /// Boxes are created on the first call and reused by index afterwards, so entry i must keep
    /// matching location i.
    /// </summary>
    protected override void registerSupportListeners()
    {
        base.registerSupportListeners();

        var preferredSupportLocation = getPreferredSupportLocation();
        var locations = (SupportLocation[])System.Enum.GetValues(typeof(SupportLocation));

        if (boundingVolumeListeners == null)
        {
            boundingVolumeListeners = new List<BoundingVolume>(locations.Length);
        }

        for (int i = 0; i < locations.Length; i++)
        {
            bool isMovedToSide;
            Vector3 supportOrigin = getSupportLocationOrigin(locations[i], out isMovedToSide);
            Vector3 supportBottom = supportOrigin;

            LandPatch terrain = GameController.Instance.park.getTerrain(supportOrigin);

            if (terrain != null)
            {
                Vector3 bottom = terrain.getPoint(supportOrigin);
                // Clamps to the origin so the box never extends upward when the terrain lies above
                // the candidate.
                if (bottom.y > supportOrigin.y)
                {
                    bottom.y = supportOrigin.y;
                }
                supportBottom = bottom;
            }
            else
            {
                // Off the map there is no ground height, so the box runs down to y = 0.
                supportBottom.y = 0;
            }

            var bounds = getBounds(supportOrigin, supportBottom, getBoundsWidth());

            BoundingBox boundingBox;
            if (boundingVolumeListeners.Count <= i)
            {
                boundingBox = gameObject.AddComponent<BoundingBox>();
                boundingBox.setSerializedMonoBehaviour(serializedMonoBehaviour);
                boundingBox.setManuallyPositioned();
                boundingBox.setPosition(supportOrigin, Quaternion.identity);
                boundingBox.layers = BoundingVolume.Layers.SupportListener;
                boundingVolumeListeners.Add(boundingBox);
            }
            else
            {
                // The cast relies on every stored listener being a BoundingBox created above.
                boundingBox = (BoundingBox)boundingVolumeListeners[i];
            }

            boundingBox.setBounds(bounds);
        }
    }

    protected override bool build()
    {
        var preferredSupportLocation = getPreferredSupportLocation();
        SupportLocation validSupportLocation;
        bool isMovedToSide;
        
        // Fails without creating anything when no candidate fits, leaving currentSupportLocation
        // null.
        if (!tryDetermineSupportLocation(preferredSupportLocation, out validSupportLocation, out isMovedToSide))
        {
            currentSupportLocation = null;
            return false;
        }

        currentSupportLocation = validSupportLocation;

        transform.position = trueOrigin;

        // Horizontal side direction: left by default, or from the track origin toward the shifted
        // pillar when moved. It is flattened and normalized at 268.
        Vector3 sideConnectorForeardDirecion = left;

        if (isMovedToSide)
        {
            var sideConnectorInstance = Instantiate(sideConnectorGO);
            sideConnectorInstance.transform.parent = instance.transform;
            sideConnectorInstance.transform.position = trueOrigin;
            sideConnectorInstance.transform.forward = (origin - trueOrigin).normalized;

            sideConnectorForeardDirecion = trueOrigin - origin;

            // The connector's volumes join the support's own so they count as part of it.
            foreach (var bv in sideConnectorInstance.GetComponentsInChildren<BoundingVolume>())
            {
                boundingVolumes.Add(bv);
            }
            
        }

        sideConnectorForeardDirecion.y = 0;
        sideConnectorForeardDirecion.Normalize();
        

        if (supportAngledGO != null)
        {
            GameObject angledSupportGO = Instantiate(supportAngledGO);
            
            SupportAngledSteel angledSupport = angledSupportGO.GetComponent<SupportAngledSteel>();
            angledSupport.origin = trueOrigin;
            // Leans along the track direction, tilted halfway toward the side. For example,
            // direction (0,0,1) with side (1,0,0) gives (0.5,0,1), which normalizes to about
            // (0.447,0,0.894).
            angledSupport.direction = (direction + sideConnectorForeardDirecion*0.5f).normalized;
            angledSupport.left = left;
            angledSupport.normal = normal;
            angledSupport.material = material;
            angledSupport.transform.parent = instance.transform;
            angledSupport.Initialize();
        }

        // Uses the bounds computed for the chosen column in tryPlaceSupportAt.
        addBoundingBox(trueOrigin, trueBounds);

        if (supportTrackConnectorGO != null)
        {
            if (!isMovedToSide || useTrackConnectorIfMoved)
            {
                var trackConnectorInstance = Instantiate(supportTrackConnectorGO);
                trackConnectorInstance.transform.parent = instance.transform;
                // Sits at the track origin rather than the pillar top, bridging the two.
                trackConnectorInstance.transform.position = origin;

                Vector3 lookAtUpDirection = Vector3.up;
                if (trackConnectorOrientation == SupportPartOrientation.VERTICAL)
                {
                    lookAtUpDirection = Vector3.up;
                }
                else if (trackConnectorOrientation == SupportPartOrientation.NORMAL)
                {
                    lookAtUpDirection = -normal;
                }

                // Up is world up or the flipped track normal; forward is cross(-left, up), so the
                // part lies across the track.
                trackConnectorInstance.transform.rotation = Unity.Mathematics.quaternion.LookRotation(Vector3.Cross(-left, lookAtUpDirection).normalized, lookAtUpDirection);
            }
        }

        // The top piece is placed only for the unmoved centre placement.
        if (supportTopGO != null && !isMovedToSide)
        {
            GameObject supportTopInstance = Instantiate(supportTopGO);
            supportTopInstance.transform.parent = instance.transform;
            supportTopInstance.transform.position = trueOrigin;
            supportTopInstance.transform.up = Vector3.up;
        }

        if (supportBaseGO != null)
        {
            GameObject supportBaseInstance = Instantiate(supportBaseGO);
            supportBaseInstance.transform.parent = instance.transform;
            // bottom was set to the ground point by tryPlaceSupportAt.
            supportBaseInstance.transform.position = bottom;
            supportBaseInstance.transform.up = Vector3.up;
        }

        instance.gameObject.AddComponent<MeshRenderer>().sharedMaterial = material;

        // Two extrusion points give one straight column from the pillar top to the ground. The
        // mesh is built in the instance's local space and kept in generatedMeshes so it is
        // destroyed on rebuild.
        Extruder extruder = getShapeExtruder();
        extruder.extrude(trueOrigin, Vector3.down, Vector3.forward);
        extruder.extrude(bottom, Vector3.down, Vector3.forward);
        Mesh mesh = extruder.getMesh(instance.transform.worldToLocalMatrix);

        MeshFilter filter = instance.gameObject.AddComponent<MeshFilter>();
        filter.sharedMesh = mesh;
        generatedMeshes.Add(mesh);

        if (supportMiddleGO != null)
        {
            float distance = trueOrigin.y - bottom.y;
            float i = 0.6f;
            // Places decorators from 0.6 upward until within 0.2 of the top. For example, height
            // 2.0 with spacing 0.5 places them at 0.6, 1.1 and 1.6, then 2.1 stops. With spacing 0
            // only the one at 0.6 is placed, and only if the height exceeds 0.8.
            while (distance - i > 0.2f)
            {
                GameObject supportMiddleInstance = Instantiate(supportMiddleGO);
                supportMiddleInstance.transform.parent = instance.transform;
                supportMiddleInstance.transform.position = bottom + Vector3.up * i;
                supportMiddleInstance.transform.up = Vector3.up;

                if(middleDecoratorSpacings <= 0)
                    break;
                i += middleDecoratorSpacings;
            }
        }

        return true;
    }

    /// <summary>
    /// Tries each location at most once, starting at the preferred one and wrapping. Preferred
    /// RIGHT (2) tries RIGHT, CENTER, LEFT; preferred LEFT tries LEFT, RIGHT, CENTER. The first
    /// success wins and its placement data stays stored; if none succeeds the result is false and
    /// the location is reported as CENTER.
    /// </summary>
    private bool tryDetermineSupportLocation(SupportLocation preferredLocation, out SupportLocation validSupportLocation, out bool isMovedToSide)
    {
        isMovedToSide = false;
        var locations = (SupportLocation[])System.Enum.GetValues(typeof(SupportLocation));
        int j = (int)preferredLocation;
        foundValidLocation = false;
        validSupportLocation = SupportLocation.CENTER;
        for (int i = 0; i < locations.Length; i++)
        {
            if(tryPlaceSupportAt(locations[j], out isMovedToSide))
            {
                foundValidLocation = true;
                validSupportLocation = locations[j];
                break;
            }

            j++;
            j %= locations.Length;
        }

        return foundValidLocation;
    }

    protected override bool isVisible()
    {
        if (!foundValidLocation)
        {
            return false;
        }

        return base.isVisible();
    }

    /// <summary>
    /// For example, supportOffset 0.3 with VERTICAL orientation starts the pillar 0.3 below the
    /// track origin.
    /// </summary>
    private Vector3 getOriginalSupportLocationOrigin()
    {
        Vector3 origin = this.origin;

        if (supportOffsetOrientation == SupportPartOrientation.NORMAL)
        {
            origin += normal * supportOffset;
        }
        else
        {
            origin += Vector3.down * supportOffset;
        }

        return origin;
    }

    private Vector3 getSupportLocationOrigin(SupportLocation supportLocation, out bool isMovedToSide)
    {
        isMovedToSide = false;
        if (supportLocation == SupportLocation.CENTER)
        {
            // With inverted = 1, a level track rolled by angle θ has normal.y = cos θ and left.y =
            // sin θ. The test therefore fires beyond a 45° bank, and the centre pillar moves along
            // the horizontal part of the normal instead of staying under the origin. The offset is
            // ignored in that case.
            float slopeness = Vector3.Dot(normal * inverted, Vector3.up);
            if (slopeness > 0 && Mathf.Abs(Vector3.Dot(left, Vector3.up)) > slopeness)
            {
                var horizontalSideways = normal;
                horizontalSideways.y = 0;
                horizontalSideways.Normalize();
                isMovedToSide = true;
                return origin + horizontalSideways * moveDistance;
            }
            
            return getOriginalSupportLocationOrigin();
        }

        // The side placements shift the track origin horizontally by moveDistance and ignore
        // supportOffset.
        if (supportLocation == SupportLocation.LEFT)
        {
            var horizontalLeft = left;
            horizontalLeft.y = 0;
            horizontalLeft.Normalize();
            isMovedToSide = true;
            return origin + horizontalLeft * moveDistance;
        }

        if (supportLocation == SupportLocation.RIGHT)
        {
            var horizontalRight = -left;
            horizontalRight.y = 0;
            horizontalRight.Normalize();

            isMovedToSide = true;
            return origin + horizontalRight * moveDistance;
        }

        return getOriginalSupportLocationOrigin();
    }

    /// <summary>
    /// Fails when the candidate is off the map, when the ground is above its origin (the column
    /// would start underground), or when the column bounds overlap anything on the Buildvolume
    /// layer. Only success writes trueOrigin, bottom and trueBounds.
    /// </summary>
    private bool tryPlaceSupportAt(SupportLocation location, out bool isMovedToSide)
    {
        Vector3 supportOrigin = getSupportLocationOrigin(location, out isMovedToSide);
        
        LandPatch terrain = GameController.Instance.park.getTerrain(supportOrigin);

        if (terrain == null)
            return false;

        Vector3 supportBottom = terrain.getPoint(supportOrigin);

        if (supportBottom.y > supportOrigin.y)
        {
            return false;
        }

        Bounds bounds = getBounds(supportOrigin, supportBottom, getBoundsWidth());
        GameObject colliding = Collisions.Instance.check(bounds, BoundingVolume.Layers.Buildvolume, supportOrigin);

        if (colliding == null)
        {
            trueOrigin = supportOrigin;
            bottom = supportBottom;
            trueBounds = bounds;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns a new extruder on each call, so each call begins an empty mesh.
    /// </summary>
    protected Extruder getShapeExtruder()
    {
        Extruder extruder;

        if (supportShape == SupportShape.TUBE)
        {
            var ex = new TubeExtruder(tubeRadius, tubeVertCount);
            ex.faceSmoothing = tubeSmoothFaces;
            extruder = ex;
        }
        else // SupportShape.RECTANGULAR:
        {
            extruder = new BoxExtruder(rectangleSize, rectangleSize);
        }

        extruder.setUV(15, 15);

        return extruder;
    }
}
