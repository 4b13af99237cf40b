/*
 * Rebuilds a ZoneVisualization for every park zone on start and whenever a zone is added or
 * removed. Each rebuild first counts, for every tile side, how many zones border it. It then
 * finalizes the zones in order with shared tables, so the border strips of overlapping zones are
 * thinned and offset, and each tile is filled once. The highlighted zone, if it is in the park,
 * goes first.
 */
using System.Collections.Generic;
using UnityEngine;

public class ZonesDrawer: MonoBehaviour
{
    /// <summary>
    /// Read only during drawZones; changing it takes effect on the next rebuild.
    /// </summary>
    public Zone highlightZone;

    private readonly List<ZoneVisualization> zoneVisualizations = new List<ZoneVisualization>();
    private Dictionary<int, int[]> borderLayers = new Dictionary<int, int[]>();

    void Start()
    {
        drawZones();
        GameController.Instance.park.OnZoneAddedOrRemoved += drawZones;
    }
    
    private void OnDestroy()
    {
        if (GameController.Instance.isQuittingGame)
            return;
        
        foreach (var zoneVisualization in zoneVisualizations)
        {
            Destroy(zoneVisualization.gameObject);
        }
        zoneVisualizations.Clear();
        
        GameController.Instance.park.OnZoneAddedOrRemoved -= drawZones;
    }

    public void drawZones()
    {
        foreach (var zoneVisualization in zoneVisualizations)
        {
            Destroy(zoneVisualization.gameObject);
        }
        
        initZoneVisualizations();
        initBorderLayers();
        finalizeBorderLayers();
    }

    private IEnumerable<Zone> getZones()
    {
        var parkZones = GameController.Instance.park.getZones();

        // Putting the highlighted zone first lets it claim fill tiles and the lowest border
        // offsets before the others.
        if (highlightZone != null && parkZones.Contains(highlightZone))
        {
            yield return highlightZone;
        }
        
        foreach (var zone in parkZones)
        {
            if (highlightZone != null && zone == highlightZone)
                continue;
            
            yield return zone;
        }
    }
    
    private void initZoneVisualizations()
    {
        zoneVisualizations.Clear();

        foreach (var zone in getZones())
        {
            var zoneVisualization = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.zoneVisualizationGO);
            zoneVisualization.setZone(zone);
            zoneVisualization.highlight = zone == highlightZone;
            zoneVisualization.otherZoneHighlighted = !zoneVisualization.highlight && highlightZone != null;
            zoneVisualizations.Add(zoneVisualization);
        }
    }
    
    /// <summary>
    /// Per tile id and side, counts the zones bordering that side. Example: a tile whose side 1
    /// borders both zone A and zone B ends with [0,2,0,0].
    /// </summary>
    private void initBorderLayers()
    {
        borderLayers.Clear();
        for (int i = 0; i < zoneVisualizations.Count; i++)
        {
            LandPatchesList[] landPatchesListArray = zoneVisualizations[i].getBorderLandPatchesLists();
            for (int j = 0; j < landPatchesListArray.Length; j++)
            {
                foreach (var lp in landPatchesListArray[j])
                {
                    var id = lp.getID();
                    if (!borderLayers.ContainsKey(id))
                    {
                        borderLayers.Add(id, new int[landPatchesListArray.Length]);
                    }
                    borderLayers[id][j]++;
                }
            }
        }
    }
    
    private void finalizeBorderLayers()
    {
        // Fresh for each rebuild, and shared across zones so later ones see what earlier ones
        // drew.
        var appliedBorderLayers = new Dictionary<int, int[]>();
        var appliedLayers = new HashSet<int>();
        for (int i = 0; i < zoneVisualizations.Count; i++)
        {
            zoneVisualizations[i].Finalize(borderLayers, appliedBorderLayers, appliedLayers);
        }
    }
    
}
