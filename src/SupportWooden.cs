/*
 * Builds a wooden support column in one grid cell as a stack of pillar pieces, running from a
 * height snapped down to half units to the terrain's lowest point, and hides pieces that overlap
 * build volumes. build() picks straight or angled prefabs and a facing from crossedSides. It
 * places half and full pieces under the container made by createInstanceObject, gives each piece
 * its own Support-layer bounding box, and caches the union of those boxes. hideUnhide() does
 * nothing until build() has set that union.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SupportWooden : Support
{
    /// <summary>
    /// Parent for every piece; createInstanceObject replaces it, so a rebuild starts from an empty
    /// child.
    /// </summary>
    protected GameObject instance;

    public GameObject[] supportGOs;
    public GameObject[] supportVariationGOs;
    public GameObject[] supportAngledGOs;
    public GameObject footerGO;
    public GameObject footerAngledGO;

    /// <summary>
    /// Indices into the prefab arrays; build() gives full pieces 1-unit-tall bounds and half pieces
    /// 0.5-unit bounds.
    /// </summary>
    private const int SUPPORT_FULL = 0;
    private const int SUPPORT_HALF = 1;
    private const int SUPPORT_QUARTER = 2;

    [NonSerialized]
    public int crossedSides;
    /// <summary>
    /// Cell coordinates; pieces are centred at x + 0.5, z + 0.5.
    /// </summary>
    [NonSerialized]
    public int x;
    /// <summary>
    /// Top of the column; build() snaps it down to a multiple of 0.5.
    /// </summary>
    [NonSerialized]
    public float y;
    [NonSerialized]
    public int z;

    /// <summary>
    /// Union of all bounding volumes after build(); it is the broad query region for hideUnhide and
    /// is valid only while hasBounds is true.
    /// </summary>
    private Bounds compositeBounds;
    private bool hasBounds;

    protected override void createInstanceObject()
    {
        if (instance != null)
        {
            // Removes the previous pieces before the new container is created.
            Destroy(instance);
        }

        instance = new GameObject("Instance");
        instance.transform.parent = transform;
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.identity;
    }

    protected override bool build()
    {
        base.build();

        var localSupportGOs = supportGOs;
        GameObject localFooter = footerGO;
        var pillarRotation = Vector3.forward;
        // Values 3, 6, 12 and 9 switch to the angled prefabs and footer. Values 5 and 10 keep the
        // straight prefabs and change only the facing. Any other value keeps straight prefabs
        // facing forward.
        if (crossedSides == 3)
        {
            localSupportGOs = supportAngledGOs;
            localFooter = footerAngledGO;
            pillarRotation = Vector3.back;
        }
        else if (crossedSides == 6)
        {
            localSupportGOs = supportAngledGOs;
            localFooter = footerAngledGO;
            pillarRotation = Vector3.right;
        }
        else if (crossedSides == 12)
        {
            localSupportGOs = supportAngledGOs;
            localFooter = footerAngledGO;
            pillarRotation = Vector3.forward;
        }
        else if (crossedSides == 9)
        {
            localSupportGOs = supportAngledGOs;
            localFooter = footerAngledGO;
            pillarRotation = Vector3.left;
        }
        else if (crossedSides == 5)
        {
            pillarRotation = Vector3.right;
        }
        else if (crossedSides == 10)
        {
            pillarRotation = Vector3.forward;
        }

        Vector3 pos = new Vector3(x + 0.5f, y, z + 0.5f);
        LandPatch terrain = GameController.Instance.park.getTerrain(pos);
        // No terrain returns false without destroying the object, unlike the too-short case below.
        if (terrain == null)
        {
            return false;
        }

        float lowestHeight = terrain.getLowestHeight();

        // Rounds to the nearest half, then steps down if that overshot, which floors to a half
        // step: y = 2.7 gives 2.5, and y = 2.8 rounds to 3.0 and steps back to 2.5.
        float newY = (Mathf.RoundToInt(this.y * 2)) / 2.0f;
        if (newY > this.y)
        {
            newY -= 0.5f;
        }

        // A column shorter than half a unit above the lowest terrain point is destroyed rather
        // than built.
        if (newY < lowestHeight + 0.5f)
        {
            Destroy(gameObject);
            return false;
        }

        int fullGOs = Mathf.FloorToInt(newY);

        var boardGOs = new List<GameObject>();
        // A top half piece is placed when the height ends in .5. For example, newY = 2.5 with
        // lowest 0.3 gives a half piece at 2.0, full pieces at 1 only, and a bottom half piece at
        // 0.5.
        if (newY - fullGOs >= 0.5f)
        {
            pos.y = newY - 0.5f;
            var pillarGO = Instantiate(localSupportGOs[SUPPORT_HALF], pos, Quaternion.identity, instance.transform);
            boardGOs.Add(pillarGO);
            pillarGO.gameObject.layer = 15;

            if (setRotationFromCrossedSides)
            {
                pillarGO.transform.forward = pillarRotation;
            }
            else
            {
                pillarGO.transform.localRotation = Quaternion.identity;
            }

            BoundingBox bb = pillarGO.AddComponent<BoundingBox>();
            bb.setSerializedMonoBehaviour(serializedMonoBehaviour);
            bb.layers = BoundingVolume.Layers.Support;
            bb.setBounds(new Bounds(Vector3.up * 0.5f / 2, new Vector3(1, 0.5f, 1)));
            bb.setManuallyPositioned();
            bb.setPosition(pos, pillarGO.transform.rotation);
            boundingVolumes.Add(bb);

            newY -= 0.5f;
        }

        // Full pieces go downward from one below the floored height while i stays at or above the
        // lowest terrain height. newY tracks the remaining bottom edge.
        for (int i = fullGOs - 1; i >= lowestHeight; i--)
        {
            var localSupportGO = localSupportGOs;
            // Every level whose index is a multiple of 3 uses the variation prefab, but only with
            // the straight set.
            if (i % 3 == 0 && localSupportGOs == supportGOs)
            {
                localSupportGO = supportVariationGOs;
            }
            pos.y = i;

            var pillarGO = Instantiate(localSupportGO[SUPPORT_FULL], pos, Quaternion.identity, instance.transform);
            boardGOs.Add(pillarGO);
            pillarGO.gameObject.layer = 15;

            if (setRotationFromCrossedSides)
            {
                pillarGO.transform.forward = pillarRotation;
            }
            else
            {
                pillarGO.transform.localRotation = Quaternion.identity;
            }

            BoundingBox bb = pillarGO.AddComponent<BoundingBox>();
            bb.setSerializedMonoBehaviour(serializedMonoBehaviour);
            bb.layers = BoundingVolume.Layers.Support;
            bb.setBounds(new Bounds(Vector3.up / 2, Vector3.one));
            bb.setManuallyPositioned();
            bb.setPosition(pos, pillarGO.transform.rotation);
            boundingVolumes.Add(bb);

            newY--;
        }

        // Fills the gap left above uneven terrain with a half piece when the remaining bottom edge
        // is still above the lowest point.
        if (newY > lowestHeight)
        {
            pos.y = newY - 0.5f;
            var pillarGO = Instantiate(localSupportGOs[SUPPORT_HALF], pos, Quaternion.identity, instance.transform);
            boardGOs.Add(pillarGO);
            pillarGO.gameObject.layer = 15;

            if (setRotationFromCrossedSides)
            {
                pillarGO.transform.forward = pillarRotation;
            }
            else
            {
                pillarGO.transform.localRotation = Quaternion.identity;
            }

            BoundingBox bb = pillarGO.AddComponent<BoundingBox>();
            bb.setSerializedMonoBehaviour(serializedMonoBehaviour);
            bb.layers = BoundingVolume.Layers.Support;
            bb.setBounds(new Bounds(Vector3.up * 0.5f / 2, new Vector3(1, 0.5f, 1)));
            bb.setManuallyPositioned();
            bb.setPosition(pos, pillarGO.transform.rotation);
            boundingVolumes.Add(bb);

            newY -= 0.5f;
        }

        // The footer is parented to the last piece added, which is the lowest one.
        if (boardGOs.Count > 0 && localFooter != null)
        {
            Instantiate(localFooter, boardGOs[boardGOs.Count - 1].transform);
        }

        if (boundingVolumes.Count > 0)
        {
            hasBounds = true;
            compositeBounds = boundingVolumes[0].getBounds();
            for (int i = 1; i < boundingVolumes.Count; ++i)
                compositeBounds.Encapsulate(boundingVolumes[i].getBounds());
        }

        return true;
    }

    /// <summary>
    /// Places four base objects at the cell corners, each turned a further 90 degrees.
    /// </summary>
    private void instantiateBases(GameObject supportGO)
    {
        instantiateBase(supportGO, new Vector3(-0.5f, 0, 0.5f), 0);
        instantiateBase(supportGO, new Vector3(0.5f, 0, 0.5f), 90);
        instantiateBase(supportGO, new Vector3(0.5f, 0, -0.5f), 180);
        instantiateBase(supportGO, new Vector3(-0.5f, 0, -0.5f), 270);
    }

    private void instantiateBase(GameObject supportGO, Vector3 centerOffset, float rotation)
    {
        GameObject baseInstance = Instantiate(supportBaseGO);
        baseInstance.transform.parent = supportGO.transform;

        Vector3 basePosition = supportGO.transform.position;
        Vector3 alignPosition = basePosition + centerOffset;
        LandPatch terrain = GameController.Instance.park.getTerrain(alignPosition);
        // Each base sits at the terrain height under its own corner, not at the pillar's height.
        basePosition.y = terrain.getPoint(alignPosition).y;

        baseInstance.transform.position = basePosition;
        baseInstance.transform.localRotation = Quaternion.Euler(0, rotation, 0);
    }

    /// <summary>
    /// Reused buffer for collision queries, so hideUnhide does not allocate on each call.
    /// </summary>
    List<BoundingVolume> collisionResultList = new List<BoundingVolume>();

    protected override void hideUnhide(bool collisionsChanged = false)
    {
        if (!hasBounds)
        {
            return;
        }
        bool anyChanged = false;

        // The composite bounds find candidate build volumes once, then each piece is tested only
        // against those candidates.
        Collisions.Instance.getColliding(collisionResultList, compositeBounds, BoundingVolume.Layers.Buildvolume);
        foreach (BoundingVolume bb in boundingVolumes)
        {
            bool newActive = true;
            foreach (BoundingVolume collidingBb in collisionResultList)
            {
                if (bb.collides(collidingBb))
                {
                    newActive = false;
                    break;
                }
            }
            // Only real changes in active state count, so unchanged columns skip the refresh
            // below.
            if (newActive != bb.gameObject.activeSelf) anyChanged = true;
            
            bb.gameObject.SetActive(newActive);
        }

        // After pieces appear or vanish, mouse colliders are registered again for the parent
        // buildable and custom colours are reapplied so the active pieces match.
        if (anyChanged)
        {
            BuildableObject bo = GetComponentInParent<BuildableObject>();
            if (bo != null)
            {
                MouseCollisions.Instance.addColliders(bo, gameObject, true);
            }

            CustomColors customColors = GetComponentInParent<CustomColors>();
            if (customColors != null)
            {
                customColors.apply();
            }
        }
    }

    /// <summary>
    /// When false, pieces keep identity rotation and ignore the facing chosen from crossedSides.
    /// </summary>
    [NonSerialized] public bool setRotationFromCrossedSides = true;
}
