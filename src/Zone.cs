/*
 * Named, coloured zone made of a set of tiles, held in a LandPatchesList and handed out through a
 * read-only view. Adding or removing a tile attaches or detaches every EmployeePath block on it.
 * Removing the last tile removes the whole zone. remove() detaches the tiles, paths and assigned
 * employees, then removes the zone from the park. Tile coordinates are saved as a Base64 protobuf
 * string under "tiles", and on load they are linked back by a handler that runs after
 * deserialization.
 */
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using UnityEngine;

public class Zone : SerializedRawObject, System.IComparable {
    public delegate void OnNameChangedHandler();

    public delegate void OnColorChangedHandler();

    [Serialized]
    public string Name {
        get { return __name; }
        // Every assignment fires OnNameChanged and then tells the park its zones changed, even
        // when the name is unchanged. This needs GameController.Instance.park to exist.
        set {
            __name = value;
            if (OnNameChanged != null) {
                OnNameChanged();
            }

            GameController.Instance.park.triggerOnZonesChanged();
        }
    }

    [Serialized]
    public Color Color {
        get { return __color; }
        // Unlike Name, only the zone's own OnColorChanged handlers hear about a colour change.
        set {
            __color = value;
            if (OnColorChanged != null) {
                OnColorChanged();
            }
        }
    }

    public event OnNameChangedHandler OnNameChanged;
    public event OnColorChangedHandler OnColorChanged;

    public delegate void OnRemoveHandler();

    public event OnRemoveHandler OnRemove;

    private string __name;
    private Color __color;
    private LandPatchesList landPatchesList = new LandPatchesList();
    private LandPatchesListReadOnly landPatchesListReadOnly;

    public Zone() {
        // The view wraps the same list, so it always reflects the zone's current tiles.
        landPatchesListReadOnly = new LandPatchesListReadOnly(landPatchesList);
    }

    public void addLandPatch(LandPatch landPatch) {
        landPatch.getID();
        // A duplicate tile is ignored by the list, but the paths on it are still attached below.
        landPatchesList.addLandPatch(landPatch);

        // Every EmployeePath block at the tile's coordinates is attached to this zone.
        foreach (Block block in GameController.Instance.park.blockRegistry.getObjects(landPatch.x, landPatch.z)) {
            EmployeePath path = block as EmployeePath;
            if (path != null) {
                path.attachToZone(this);
            }
        }
    }

    public void removeLandPatch(LandPatch landPatch) {
        bool removed = landPatchesList.removeLandPatch(landPatch);
        // The zone removes itself only when this call actually took a tile out and no tiles
        // remain.
        if (removed && landPatchesList.Count <= 0) {
            remove();
        }

        // Detaches the tile's EmployeePath blocks whether or not the tile was in this zone.
        foreach (Block block in GameController.Instance.park.blockRegistry.getObjects(landPatch.x, landPatch.z)) {
            EmployeePath path = block as EmployeePath;
            if (path != null) {
                path.attachToZone(null);
            }
        }
    }

    public bool contains(Vector3 position) {
        // Floors to tile coordinates, so (3.7, y, -0.2) checks tile (3, -1).
        return contains(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.z));
    }

    public bool contains(int x, int z) {
        return landPatchesList.contains(x, z);
    }

    public bool contains(LandPatch landPatch) {
        return landPatchesList.contains(landPatch);
    }

    public void remove() {
        // Runs from the end because removeZone shrinks the list during the loop, and walking
        // backwards keeps the lower indices valid.
        for (int i = landPatchesList.Count - 1; i >= 0; i--) {
            LandPatch landPatch = landPatchesList[i];
            landPatch.removeZone(this); // Will call removeLandPatch(landPatch) which will remove if count reaches 0

            foreach (Block block in GameController.Instance.park.blockRegistry.getObjects(landPatch.x, landPatch.z)) {
                EmployeePath path = block as EmployeePath;
                if (path != null) {
                    path.attachToZone(null);
                }
            }
        }

        // Clears the assignment of every employee assigned to this zone.
        foreach (var employee in GameController.Instance.park.getEmployees()) {
            if (employee.assignedToZone == this) {
                employee.setAssignedToZone(null);
            }
        }

        GameController.Instance.park.removeZone(this);
    }

    public void triggerOnRemoveHandlers() {
        if (OnRemove != null) {
            OnRemove();
        }
    }

    public LandPatchesListReadOnly getLandPatches() {
        return landPatchesListReadOnly;
    }

    public int getLandPatchesCount() {
        return landPatchesList.Count;
    }

    /// <summary>
    /// Retrieve the sum average coordinates of the full set of tiles within this zone.
    /// </summary>
    /// <returns>Average Vector3 coordinate of zone</returns>
    public Vector3 getCenterPoint() {
        // Averages tile centres, meaning each tile's coordinates plus 0.5. For tiles (0,0) and
        // (2,0) this gives x = (0.5 + 2.5) / 2 = 1.5 and z = 0.5. With no tiles, x and z become
        // 0/0, which is NaN.
        var position = Vector3.zero;
        foreach (LandPatch tile in landPatchesList) {
            position.x += tile.x + 0.5f;
            position.z += tile.z + 0.5f;
        }

        position.x /= landPatchesList.Count;
        position.z /= landPatchesList.Count;
        // Takes the height from the park terrain at the averaged point.
        position.y = GameController.Instance.park.getHeightAt(position);

        return position;
    }

    public override bool canBeReferenced() {
        return true;
    }

    public int CompareTo(object obj) {
        if (obj == null) return 1;
        // The same instance compares equal. Other zones are ordered by Name using
        // string.CompareTo, which is culture-sensitive.
        if (this == obj) return 0;

        Zone other = obj as Zone;

        return Name.CompareTo(other.Name);
    }

    public List<Attraction> getAttractionsWithEntranceInZone() {
        List<Attraction> found = new List<Attraction>();
        foreach (LandPatch tile in landPatchesList) {
            foreach (Block block in GameController.Instance.park.blockRegistry.getObjects(tile.x, tile.z)) {
                Entrance entrance = block as Entrance;
                // The Contains check lists each attraction once, even when several of its
                // entrances lie in the zone.
                if (entrance != null && !found.Contains(entrance.attraction)) {
                    found.Add(entrance.attraction);
                }
            }
        }

        return found;
    }

    public List<Attraction> getAttractionsWithExitInZone() {
        List<Attraction> found = new List<Attraction>();
        foreach (LandPatch tile in landPatchesList) {
            foreach (Block block in GameController.Instance.park.blockRegistry.getObjects(tile.x, tile.z)) {
                Exit exit = block as Exit;
                if (exit != null && !found.Contains(exit.attraction)) {
                    found.Add(exit.attraction);
                }
            }
        }

        return found;
    }

    public List<ProductShop> getProductShopsInZone() {
        return getShopsInZone<ProductShop>();
    }

    public List<T> getShopsInZone<T>() where T : Shop {
        List<T> found = new List<T>();
        foreach (LandPatch tile in landPatchesList) {
            foreach (Block block in GameController.Instance.park.blockRegistry.getObjects(tile.x, tile.z)) {
                // The `as T` cast is allowed because T is constrained to the Shop class, and it
                // keeps only blocks of type T or a subtype.
                T shop = block as T;
                if (shop != null && !found.Contains(shop)) {
                    found.Add(shop);
                }
            }
        }

        return found;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values) {
        base.serialize(context, values);
        // Only x and z are saved, and the tiles are looked up again on load.
        List<TileCoordinate> tileCoords = new List<TileCoordinate>();
        foreach (var landPatch in landPatchesList) {
            TileCoordinate tc = new TileCoordinate();
            tc.x = landPatch.x;
            tc.z = landPatch.z;
            tileCoords.Add(tc);
        }

        string tiles;
        using (MemoryStream ms = new MemoryStream()) {
            // Encodes the protobuf bytes as Base64 so the tile list can be stored as a string
            // value.
            ProtoBuf.Serializer.Serialize(ms, tileCoords);
            ms.Flush();
            // ToArray returns the whole buffer whatever the position, so the rewind does not
            // affect the result.
            ms.Position = 0;

            tiles = System.Convert.ToBase64String(ms.ToArray());
        }

        // Dictionary.Add throws if "tiles" is already in values.
        values.Add("tiles", tiles);
    }


#pragma warning disable 612, 618 // Needed to avoid (useless) deprecation warning on a deprecated class used to parse
    // the legacy save file data.
    public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
        base.deserialize(context, values);
        List<TileCoordinate> tileCoordinates = new List<TileCoordinate>();
        // Without a "tiles" entry the zone loads with no tiles.
        if (values.ContainsKey("tiles")) {
            using (MemoryStream ms = new MemoryStream(System.Convert.FromBase64String((string) values["tiles"]))) {
                ms.Seek(0, SeekOrigin.Begin);
                // Reads back the same List<TileCoordinate> shape that serialize wrote.
                tileCoordinates = ProtoBuf.Serializer.Deserialize<List<TileCoordinate>>(ms);
            }
        }

        // Linking is put off until the after-deserialization handler runs, and the terrain is
        // looked up only then.
        Deserializer.Instance.addAfterDeserializationHandler(() => {
#pragma warning restore 612, 618
            foreach (var coord in tileCoordinates) {
                LandPatch lp = GameController.Instance.park.getTerrain(coord.x, coord.z);
                // Links both sides: the tile records this zone, and addLandPatch adds the tile and
                // attaches its employee paths.
                lp.addZone(this);
                addLandPatch(lp);
            }
        });
    }
}
