/*
 * A wooden layout that ignores segment type and puts one wooden support location on each tile the
 * segment crosses. Each location gets its tile, the sides crossed on that tile, and a position at
 * the tile center at the lowest rail height. It is then rebuilt and collected for the inherited
 * afterSupportInstantiation.
 */
using UnityEngine;

public class WoodenSupportInstantiator : SupportInstantiator {    

    public override void instantiateSupports(MeshGenerator meshGenerator, TrackSegment4 trackSegment, GameObject putMeshOnGO, SupportConfiguration supportConfiguration)
    {
        supportLocations.Clear();

        CrossedTiles crossedTiles = trackSegment.getCrossedTiles();
        
        if (supportConfiguration != null)
        {            
            foreach (CrossedTileInfo tileInfo in crossedTiles.crossedTilesInfo)
            {
                // The location prefab must be a SupportLocationWooden, because the as cast
                // otherwise gives null. Without a configuration, nothing is placed.
                SupportLocationWooden supportLocationWooden = Instantiate(supportConfiguration.supportLocationGO) as SupportLocationWooden;

                supportLocationWooden.supportConfiguration = supportConfiguration;
                supportLocationWooden.trackSegment = trackSegment;
                supportLocationWooden.crossedSides = crossedTiles.getCrossedSides(tileInfo.getWorldX(), tileInfo.getWorldZ());
                supportLocationWooden.crossedTile = tileInfo;
                supportLocationWooden.transform.parent = trackSegment.transform;
                // Adding 0.5 to the tile's world x and z centers the location on the tile.
                supportLocationWooden.transform.position = new Vector3(tileInfo.getWorldX() + 0.5f, 
                                                                       tileInfo.getMinYOnRails(), 
                                                                       tileInfo.getWorldZ() + 0.5f);
                supportLocationWooden.rebuild();
                
                supportLocations.Add(supportLocationWooden);
            }
        }
    }    
}
