/*
 * Represents one point on a track segment where a support may stand, and owns the support built
 * there. The instantiator fills trackSegment, t, sideOffset, fixedHeight and supportConfiguration,
 * then calls rebuild. rebuild computes the anchor from the segment, rejects points without ground
 * clearance, chooses a support setting by height and segment, and either reuses or replaces the
 * support instance. registerBoundingVolumes later hands all child volumes to the segment, and
 * terraforming repeats rebuild and registration.
 */
using UnityEngine;

public class SupportLocation : MonoBehaviour, ITerraformListener
{
    [System.NonSerialized] public TrackSegment4 trackSegment;
    [System.NonSerialized] public float t;    
    [System.NonSerialized] public float sideOffset;
    /// <summary>
    /// When set, this replaces the y of the track pivot before the offsets are applied.
    /// </summary>
    [System.NonSerialized] public float? fixedHeight = null;

    [System.NonSerialized] public SupportConfiguration supportConfiguration;

    Support supportInstance;
    
    /// <summary>
    /// Index of the support setting behind supportInstance; -1 means none, which forces the next
    /// rebuild to instantiate a new support.
    /// </summary>
    int activeSupportConfigurationIndex = -1;

    BoundingBox boundingBox;

    /// <summary>
    /// When false, rebuild skips all track sampling and ground checks and uses the first support
    /// setting.
    /// </summary>
    protected bool collectTrackSegmentInfo = true;

    protected virtual void Awake()
    {
        // Awake runs inside Instantiate, before trackSegment is assigned. registerBoundingVolumes
        // sets the owner again, and its GetComponentsInChildren call also returns this object's
        // own box.
        boundingBox = gameObject.AddComponent<BoundingBox>();
        boundingBox.setSerializedMonoBehaviour(trackSegment);
        boundingBox.layers |= BoundingVolume.Layers.Support;

        Bounds bounds = new Bounds();
        bounds.size = Vector3.one * 0.1f;
        boundingBox.setBounds(bounds);
    }

    public void registerBoundingVolumes()
    {
        foreach (BoundingVolume boundingVolume in GetComponentsInChildren<BoundingVolume>())
        {
            boundingVolume.setSerializedMonoBehaviour(trackSegment);
            boundingVolume.registerBoundingVolume();
        }
    }

    public void onTerraformed()
    {
        rebuild();
        // Registration repeats because rebuild may have replaced the support and its volumes.
        registerBoundingVolumes();
    }

    public void rebuild()
    {
        Vector3 point = Vector3.zero;
        Vector3 normal = Vector3.zero;
        Vector3 tangent = Vector3.zero;
        Vector3 left = Vector3.zero;
        Vector3 centerTubeMiddle = Vector3.zero;
        float height = 0;

        MeshGenerator meshGenerator = trackSegment.track.TrackedRide.meshGenerator;

        if (collectTrackSegmentInfo)
        {
            normal = trackSegment.getNormal(t);
            point = meshGenerator.getTrackPivot(trackSegment.getPoint(t), normal);

            if (fixedHeight != null) point.y = fixedHeight.Value;

            tangent = trackSegment.getTangentPoint(t);
            // left is perpendicular to both normal and tangent, and sideOffset moves the anchor
            // along it.
            left = Vector3.Cross(normal, tangent).normalized;

            float offsetY;
            if (trackSegment is ElevatorStraight)
            {
                offsetY = meshGenerator.getElevatorSupportOffsetY();
            }
            else if (trackSegment is Turntable)
            {
                offsetY = meshGenerator.getTurntableSupportOffsetY();
            }            
            else
            {
                offsetY = meshGenerator.getCenterPointOffsetY() + meshGenerator.getSupportOffsetY();
            }

            centerTubeMiddle = point + normal * offsetY + left * sideOffset;

            transform.parent = trackSegment.transform;
            transform.position = centerTubeMiddle;

            //check terrain
            LandPatch landPatch = GameController.Instance.park.getTerrain(centerTubeMiddle);
            // When any check fails, only the support is removed; the location itself stays.
            if (landPatch == null)
            {
                destroySupport();
                return;
            }

            Vector3 terrainPosition = landPatch.getPoint(centerTubeMiddle);
            height = (centerTubeMiddle.y - terrainPosition.y);

            if (height <= 0.25f)
            {
                destroySupport();
                return;
            }

            // A normal almost perpendicular to straight down means the track lies on its side, so
            // no support is built.
            if (Mathf.Abs(Vector3.Dot(Vector3.down, normal)) < 0.01f)
            {               
                destroySupport();
                return;
            }
        }

        Support supportGO = null;
        int newSupportConfigurationIndex = 0;

        if(collectTrackSegmentInfo)
        {
            // Every setting is checked and the last match wins: with minimum heights 0 and 5,
            // height 6 selects index 1 and height 3 selects index 0. A setting's prefab filter
            // passes when its list is null, empty or names this segment.
            for (int i = 0; i < supportConfiguration.supportSettings.Length; i++)
            {
                SupportSettings settings = supportConfiguration.supportSettings[i];

                if (height >= settings.minimumHeightAboveGround)
                {
                    if (settings.trackSegmentPrefabs == null ||
                        settings.trackSegmentPrefabs.Length == 0 ||
                        trackSegmentIsInList(settings.trackSegmentPrefabs))
                    {
                        supportGO = settings.supportGO;
                        newSupportConfigurationIndex = i;
                    }
                }
            }
        }
        else
        {
            // Without track sampling the height is unknown, so the first setting is taken
            // regardless of its minimum.
            if(supportConfiguration.supportSettings.Length > 0)
            {
                supportGO = supportConfiguration.supportSettings[0].supportGO;
            }
        }

        //switching segment asset
        if (activeSupportConfigurationIndex == newSupportConfigurationIndex && supportInstance != null)
        {
            // When the setting is the same as before, the existing support is rebuilt in place
            // rather than replaced.
            supportInstance.rebuild();
            return;
        }

        destroySupport();

        if (supportGO != null)
        {
            supportInstance = instantiateSupport(supportGO, meshGenerator, trackSegment, t, point, normal, tangent, left, centerTubeMiddle);
            supportInstance.transform.parent = transform;
            supportInstance.Initialize();
            activeSupportConfigurationIndex = newSupportConfigurationIndex;
        }
    }

    private bool trackSegmentIsInList(TrackSegment4[] prefabs)
    {
        //skip check when the TS is a blueprint so the preview TS are exchanged for real ones
        if (trackSegment.isBlueprint)
        {
            // A blueprint segment never matches a prefab list, so only settings without a list
            // apply to it.
            return false;
        }

        foreach (TrackSegment4 prefab in prefabs)
        {
            if(trackSegment.getReferenceName() == prefab.getReferenceName())
            {
                return true;
            }
        }

        return false;
    }

    private void destroySupport()
    {
        if (supportInstance != null)
        {
            // Only the support is removed here; resetting the index makes the next rebuild
            // instantiate a new one.
            trackSegment.DestroyPart(supportInstance.gameObject);
        }

        activeSupportConfigurationIndex = -1;
    }

    protected virtual Support instantiateSupport(Support supportGO, MeshGenerator meshGenerator, TrackSegment4 trackSegment, float t, Vector3 point, Vector3 normal, Vector3 tangent, Vector3 left, Vector3 centerTubeMiddle)
    {
        SupportTrackedRide support = Instantiate(supportGO) as SupportTrackedRide;
        support.origin = centerTubeMiddle;
        support.direction = Vector3.down;
        support.left = left;
        support.tangent = tangent;
        support.normal = normal;
        support.inverted = meshGenerator.getInverted();
        support.serializedMonoBehaviour = trackSegment;
        support.t = t;

        if (collectTrackSegmentInfo)
        {
            // The turn direction comes from the vertical part of the cross product of a slightly
            // earlier tangent with the current one. Turning from +z toward +x gives a positive
            // value, which is labelled a right curve, and exactly zero means straight.
            float dot = Vector3.Dot(Vector3.Cross(trackSegment.getTangentPoint(t - 0.05f), tangent), Vector3.up);

            if (dot > 0)
            {
                support.trackShape = SupportPillar.TrackShape.CURVE_RIGHT;
            }
            else if (dot < 0)
            {
                support.trackShape = SupportPillar.TrackShape.CURVE_LEFT;
            }
            else
            {
                support.trackShape = SupportPillar.TrackShape.STRAIGHT;
            }
        }

        return support;
    }
}
