/*
 * Draws one zone on the terrain as projected fill rectangles, edge strips along its outer tiles,
 * and a floating name label. setZone sorts the zone's tiles that touch a non-zone tile into four
 * lists by side. Finalize is called later with tables shared across every zone drawn together; it
 * merges those tiles, and the plain zone tiles, into as few rectangles as it can and spawns a
 * projection for each. The shared tables let zones drawn later thin and shift their edge strips
 * where earlier zones already draw the same tile side, and skip fill for tiles an earlier zone
 * already covered. After that, the zone's name and color changes are followed through events.
 */
using System.Collections.Generic;
using LlockhamIndustries.Decals;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public class ZoneVisualization : MonoBehaviour
{
    public bool highlight;
    public bool otherZoneHighlighted;

    private List<ProjectionRenderer> zoneMarkers = new List<ProjectionRenderer>();
    private List<ProjectionRenderer> zoneMarkerBorders = new List<ProjectionRenderer>();
    private UIWorldSpaceText nameText;

    private Zone zone;
    /// <summary>
    /// One list per side; the index is the side value returned by BlockHelper, so it must lie in 0
    /// to 3.
    /// </summary>
    private LandPatchesList[] borderLandPatchesLists = new LandPatchesList[4];

    public void Awake()
    {
        nameText = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.uiCenteredWorldSpaceTextGO);
    }

    public LandPatchesList[] getBorderLandPatchesLists()
    {
        return borderLandPatchesLists;
    }
    
    public void setZone(Zone zone)
    {
        this.zone = zone;
        
        // Existing lists are cleared and reused, so a caller holding them from
        // getBorderLandPatchesLists sees the new contents.
        for (int i = 0; i < borderLandPatchesLists.Length; i++)
        {
            if (borderLandPatchesLists[i] != null)
            {
                borderLandPatchesLists[i].clear();
                continue;
            }
            borderLandPatchesLists[i] = new LandPatchesList();
        }

        var landPatches = zone.getLandPatches();
        foreach (var lp in landPatches)
        {
            var adjacent = lp.getAdjacent();
            foreach (var adjacentData in adjacent)
            {
                var otherPatch = adjacentData.landPatch;
                // A tile with outside neighbours on two sides, such as a corner, goes into both
                // side lists.
                if (!otherPatch.hasZone(zone))
                {
                    var side = BlockHelper.calculateSideOtherTileIsOn(lp.x, lp.z, otherPatch.x, otherPatch.z);
                    borderLandPatchesLists[side].addLandPatch(lp);
                }
            }
        }
    }
    
    /// <summary>
    /// Must follow setZone and run once; each call spawns markers and subscribes to the zone's
    /// events again.
    /// </summary>
    public void Finalize(Dictionary<int, int[]> borderLayers, Dictionary<int, int[]> appliedBorderLayers, HashSet<int> appliedLayers)
    {
        for (int i = 0; i < borderLandPatchesLists.Length; i++)
        {
            var borderZoneRects = getMergedBorderZoneRects(i, borderLandPatchesLists[i], borderLayers, appliedBorderLayers);
            foreach (BorderZoneRect borderZoneRect in borderZoneRects)
            {
                var border = AssetManager.Instance.zoneMarkerBorderGO.Spawn();

                var widthX = borderZoneRect.maxX - borderZoneRect.minX + 1;
                var widthZ = borderZoneRect.maxZ - borderZoneRect.minZ + 1;
                // The rect's longer extent is the strip length, and Tiling repeats the texture
                // once per tile along it.
                var largestWidth = Mathf.Max(widthX, widthZ);
                // Example: two zones bordering the same tile side give 2 layers and scaleY 0.5;
                // offset 0 shifts the strip by 0.25, and offset 1 shifts it by 0.25 × (1 − 0.45) =
                // 0.1375.
                var scaleY = 1f / Mathf.Max(1.0f, borderZoneRect.getBorderLayers(i));
                var borderLayerOffset = (1.0f - scaleY) * 0.5f * (1.0f - Mathf.Clamp01((borderZoneRect.getBorderLayerOffset(i) - 0.1f) / borderZoneRect.getBorderLayers(i)));
                
                border.transform.localScale = new Vector3(
                    largestWidth, 
                    scaleY,
                    30);
                // Centred on the rect, with y set to half the 30-unit depth minus one, then
                // pointed straight down.
                border.transform.position = new Vector3(borderZoneRect.minX + (widthX/2f), border.transform.localScale.z/2f - 1, borderZoneRect.minZ + (widthZ/2f));
                border.transform.forward = Vector3.down;
                // Turns the strip to face its side: side 0 by 180 degrees, and each further side
                // by 90 degrees less.
                border.transform.Rotate(0,180-((i)*90), 0);
                border.Tiling = new Vector2(largestWidth, 1);

                if (borderLayerOffset > 0f)
                {
                    border.transform.localPosition += border.transform.up * borderLayerOffset;
                }

                zoneMarkerBorders.Add(border);
            }
        }
        
        LandPatchesList uncoveredLandPatches = new LandPatchesList();
        var zoneLandpatches = zone.getLandPatches();
        foreach (var lp in zoneLandpatches)
        {
            uncoveredLandPatches.addLandPatch(lp);
        }
        // appliedLayers is shared with zones finalized earlier, so tiles they already filled are
        // left out here and marked as filled for later zones.
        var zoneRects = getMergedZoneRects(uncoveredLandPatches, appliedLayers);
        foreach (var zoneRect in zoneRects)
        {
            var marker = AssetManager.Instance.zoneMarkerGO.Spawn();
            var width = zoneRect.maxX - zoneRect.minX + 1;
            var length = zoneRect.maxZ - zoneRect.minZ + 1;
            marker.transform.localScale = new Vector3(width, length, 30);
            marker.transform.position = new Vector3(zoneRect.minX + width/2f, marker.transform.localScale.z/2f - 1, zoneRect.minZ + length/2f);
            marker.transform.forward = Vector3.down;

            zoneMarkers.Add(marker);
        }
        
        updateNameUI();
        updateColorUI();
        
        zone.OnNameChanged += updateNameUI;
        zone.OnColorChanged += updateColorUI;
    }

    private void OnDestroy()
    {
        if (GameController.Instance.isQuittingGame)
            return;

        zone.OnNameChanged -= updateNameUI;
        zone.OnColorChanged -= updateColorUI;
        
        foreach (var marker in zoneMarkers)
        {
            marker.Recycle();
        }
        foreach (var border in zoneMarkerBorders)
        {
            border.Recycle();
        }

        Destroy(nameText.gameObject);
    }

    private void updateNameUI()
    {
        nameText.text.text = zone.Name;
        var textColor = zone.Color;
        if (highlight)
        {
            // Highlighted names are brightened by 20 percent; the channels are not clamped, so
            // they may exceed 1.
            textColor.r *= 1.2f;
            textColor.g *= 1.2f;
            textColor.b *= 1.2f;
        }
        nameText.text.color = textColor;
        nameText.rectTransform.position = zone.getCenterPoint();
        // Applies the new position right away instead of waiting for the next layout pass.
        nameText.rectTransform.ForceUpdateRectTransforms();
    }

    private void updateColorUI()
    {
        var color = zone.Color;

        color.a = otherZoneHighlighted ? 0.2f : highlight ? 0.6f : 0.3f;
        foreach (var marker in zoneMarkers)
        {
            marker.SetColor(0, color);
            marker.UpdateProperties();
        }
        
        // Borders stay fully opaque unless another zone is highlighted; the highlighted zone's
        // borders are also brightened by 30 percent.
        color.a = otherZoneHighlighted ? 0.3f : 1f;
        if (highlight)
        {
            color.r *= 1.3f;
            color.g *= 1.3f;
            color.b *= 1.3f;
        }
        foreach (var border in zoneMarkerBorders)
        {
            border.SetColor(0, color);
            border.SetColor(1, color);
            border.UpdateProperties();
        }
        
        updateNameUI();
    }

    /// <summary>
    /// Inclusive bounding box in tile coordinates; the starting values are reversed so the first
    /// add sets all four bounds.
    /// </summary>
    private class ZoneRect
    {
        public int minX = int.MaxValue;
        public int maxX = int.MinValue;
        public int minZ = int.MaxValue;
        public int maxZ = int.MinValue;
        public void add(int x, int z)
        {
            minX = Mathf.Min(minX, x);
            maxX = Mathf.Max(maxX, x);
            minZ = Mathf.Min(minZ, z);
            maxZ = Mathf.Max(maxZ, z);
        }
    }

    private class BorderZoneRect : ZoneRect
    {
        /// <summary>
        /// Per side, how many zones border the tiles in this rect; 0 means no border on that side.
        /// </summary>
        private int[] borderLayers = new int[4];
        /// <summary>
        /// Per side, how many earlier rects already drew that side of these tiles; Finalize reads
        /// it to shift the strip.
        /// </summary>
        private int[] borderLayerOffset = new int[4];
        public void add(int x, int z, int[] borderLayers)
        {
            add(x, z);
            for (int i = 0; i < borderLayers.Length; i++)
            {
                if (borderLayers[i] > 0)
                {
                    this.borderLayers[i] = borderLayers[i];
                }
            }
        }

        /// <summary>
        /// Compatible unless some side is nonzero in both and differs: {2,0,0,0} fits {2,1,0,0} but
        /// not {3,0,0,0}.
        /// </summary>
        public bool bordersAreCompatible(int[] borderLayers)
        {
            for (int i = 0; i < borderLayers.Length; i++)
            {
                if (this.borderLayers[i] != 0 && borderLayers[i] != 0 && this.borderLayers[i] != borderLayers[i])
                {
                    return false;
                }
            }
            return true;
        }
        public bool bordersAreCompatible(BorderZoneRect zoneRect)
        {
            return bordersAreCompatible(zoneRect.borderLayers);
        }

        /// <summary>
        /// Records the offset only for sides this rect has layers on, and reports whether it did,
        /// so the caller counts only used slots.
        /// </summary>
        public bool applyLayerOffset(int side, int offset)
        {
            if (borderLayers[side] == 0)
                return false;
            borderLayerOffset[side] = offset;
            return true;
        }

        public int getBorderLayers(int side)
        {
            return borderLayers[side];
        }
        
        public int getBorderLayerOffset(int side)
        {
            return borderLayerOffset[side];
        }
    }

    /// <summary>
    /// Scans the bounding box row by row along x. It starts a new rect at each gap, or at a tile
    /// whose layer counts clash with the current run. It then joins each rect with later ones that
    /// start on the next row with the same x span. An empty list yields no rects, because the loops
    /// start at int.MaxValue. Every tile id here must be in borderLayers, or the lookup throws.
    /// </summary>
    private List<ZoneRect> getMergedBorderZoneRects(int side, LandPatchesList landPatchesList,
        Dictionary<int, int[]> borderLayers, Dictionary<int, int[]> appliedBorderLayers)
    {
        int minX = int.MaxValue;
        int maxX = int.MinValue;
        int minZ = int.MaxValue;
        int maxZ = int.MinValue;
        foreach (var lp in landPatchesList.landPatches)
        {
            minX = Mathf.Min(minX, lp.x);
            maxX = Mathf.Max(maxX, lp.x);
            minZ = Mathf.Min(minZ, lp.z);
            maxZ = Mathf.Max(maxZ, lp.z);
        }

        List<ZoneRect> zoneRects = new List<ZoneRect>();
        for (int z = minZ; z <= maxZ; z++)
        {
            BorderZoneRect currentRect = null;

            for (int x = minX; x <= maxX; x++)
            {
                if (!landPatchesList.contains(x, z))
                {
                    currentRect = null;
                    continue;
                }
                
                int[] borderLayersRect = borderLayers[LandPatch.getLandPatchID(x, z)];
                
                if (currentRect == null || !currentRect.bordersAreCompatible(borderLayersRect))
                {
                    currentRect = new BorderZoneRect();
                    zoneRects.Add(currentRect);
                }

                currentRect.add(x, z, borderLayersRect);
            }
        }
        
        for (int i = 0; i < zoneRects.Count - 1; i++)
        {
            BorderZoneRect r1 = (BorderZoneRect)zoneRects[i];
            
            for (int j = i + 1; j < zoneRects.Count; j++)
            {
                BorderZoneRect r2 = (BorderZoneRect)zoneRects[j];
                // Rows are added in increasing z, so r1 can keep absorbing the next matching row
                // as the scan goes on.
                if (r1.maxZ + 1 == r2.minZ && r1.minX == r2.minX && r1.maxX == r2.maxX && r1.bordersAreCompatible(r2))
                {
                    r1.maxZ = r2.maxZ;
                    zoneRects.RemoveAt(j);
                    j--;
                }
            }
        }
        
        // Each drawn tile side takes the count of rects drawn there before it as its offset, then
        // raises that count; the rect keeps the value from its last tile. Example: the second zone
        // to draw side 1 of a tile gets offset 1.
        for (int i = 0; i < zoneRects.Count; i++)
        {
            BorderZoneRect zr = (BorderZoneRect)zoneRects[i];
            for (int x = zr.minX; x <= zr.maxX; x++)
            {
                for (int z = zr.minZ; z <= zr.maxZ; z++)
                {
                    int id = LandPatch.getLandPatchID(x, z);
                    if (!appliedBorderLayers.ContainsKey(id))
                    {
                        appliedBorderLayers.Add(id, new int[4]);
                    }

                    if (zr.applyLayerOffset(side, appliedBorderLayers[id][side]))
                    {
                        appliedBorderLayers[id][side]++;
                    }
                }
            }
        }

        return zoneRects;
    }

    /// <summary>
    /// Uses the same row scan and join as the border version, without layer checks. It skips tiles
    /// already in appliedLayers and claims the rest, so each tile gets fill from only one zone.
    /// </summary>
    private List<ZoneRect> getMergedZoneRects(LandPatchesList landPatchesList, HashSet<int> appliedLayers)
    {
        int minX = int.MaxValue;
        int maxX = int.MinValue;
        int minZ = int.MaxValue;
        int maxZ = int.MinValue;
        foreach (var lp in landPatchesList.landPatches)
        {
            minX = Mathf.Min(minX, lp.x);
            maxX = Mathf.Max(maxX, lp.x);
            minZ = Mathf.Min(minZ, lp.z);
            maxZ = Mathf.Max(maxZ, lp.z);
        }

        List<ZoneRect> zoneRects = new List<ZoneRect>();
        for (int z = minZ; z <= maxZ; z++)
        {
            ZoneRect currentRect = null;

            for (int x = minX; x <= maxX; x++)
            {
                int id = LandPatch.getLandPatchID(x, z);
                if (!landPatchesList.contains(x, z) || appliedLayers.Contains(id))
                {
                    currentRect = null;
                    continue;
                }
                
                if (currentRect == null)
                {
                    currentRect = new ZoneRect();
                    zoneRects.Add(currentRect);
                }

                currentRect.add(x, z);
                appliedLayers.Add(id);
            }
        }
        
        for (int i = 0; i < zoneRects.Count - 1; i++)
        {
            ZoneRect r1 = zoneRects[i];
            
            for (int j = i + 1; j < zoneRects.Count; j++)
            {
                ZoneRect r2 = zoneRects[j];
                if (r1.maxZ + 1 == r2.minZ && r1.minX == r2.minX && r1.maxX == r2.maxX)
                {
                    r1.maxZ = r2.maxZ;
                    zoneRects.RemoveAt(j);
                    j--;
                }
            }
        }

        return zoneRects;
    }
}
