/*
 * Saved water or lava body anchored at tile x, z with a surface height and a colour. Its setters
 * raise pendingChanges when a value really changes, and changesCompleted clears the flag once a
 * caller has applied them. Materials and particle effects are looked up lazily from the
 * AssetManager's water body types.
 */
using UnityEngine;

public class WaterBody : SerializedRawObject {
    /// <summary>
    /// RGB 6, 99, 165 out of 255.
    /// </summary>
    public static Color defaultWaterColor = new Color(6f / 255f, 99f / 255f, 165f / 255f);

    public enum BodyType {
        WATER = 0,
        LAVA = 1
    }

    [Serialized]
    public int x;
    [Serialized]
    public int z;
    /// <summary>
    /// Cache filled by getWaterBodyType.
    /// </summary>
    private WaterBodyType waterBodyType;

    private BodyType __bodyType;

    [Serialized]
    [DontSerializeIfValue(BodyType.WATER)]
    public BodyType bodyType {
        get { return __bodyType;}
        set {
            if (__bodyType != value) {
                // Marks the body dirty only on a real change. Writing the same value leaves
                // pendingChanges as it was.
                pendingChanges = true;
            }
            __bodyType = value;
        }
    }

    private float __height;

    [Serialized]
    public float height {
        get { return __height; }
        set {
            if (__height != value) {
                pendingChanges = true;
            }

            __height = value;
        }
    }

    private Color __color;

    [Serialized]
    public Color color {
        get { return __color; }
        set {
            if (__color != value) {
                pendingChanges = true;
            }

            __color = value;
        }
    }

    public bool pendingChanges { get; private set; }

    /// <summary>
    /// Walks the asset types in order and remembers the first one whose DLC is owned and enabled. A
    /// type matching bodyType with its DLC available is cached and returned. A match without its
    /// DLC logs a warning and the search goes on. For example, if LAVA's DLC is missing and the
    /// first available type is water, that water type is cached and used.
    /// </summary>
    private WaterBodyType getWaterBodyType()
    {
        if (waterBodyType != null) {
            return waterBodyType;
        }

        bool missingDLC = false;
        WaterBodyType firstAvailableType = null;

        foreach (var type in ScriptableSingleton<AssetManager>.Instance.waterBodyTypes) {

            bool hasDLC = DLC.isOwnedAndEnabledInCurrentPark(type.dlc);
            if (firstAvailableType == null && hasDLC) {
                firstAvailableType = type;
            }

            if (type.bodyType == bodyType) {
                if (!hasDLC) {
                    Debug.LogWarning("Missing DLC for water body type '" + bodyType + "' at " + x + ":" + z);
                    missingDLC = true;
                    continue;
                }
                waterBodyType = type;
                return waterBodyType;
            }
        }

        if (missingDLC && firstAvailableType != null) {
            waterBodyType = firstAvailableType;
            return waterBodyType;
        }

        // Reached when nothing matched, or a match lacked its DLC and no type at all was
        // available.
        Debug.LogError("Invalid water body type '" + bodyType + "' at " + x + ":" + z);
        // Falls back to the first asset type without caching it, so later calls repeat the search
        // and the log.
        return ScriptableSingleton<AssetManager>.Instance.waterBodyTypes[0];
    }

    public bool isLava()
    {
        return bodyType == BodyType.LAVA;
    }

    public Material getMaterial()
    {
        return getWaterBodyType().material;
    }

    public Material getEdgeMaterial()
    {
        return getWaterBodyType().edgeMaterial;
    }

    public ParticleSystem getDrowningSplashdownGO()
    {
        return getWaterBodyType().drowningSplashdownGo;
    }

    public ParticleSystem getDrowningSplashesGO()
    {
        return getWaterBodyType().drowningSplashesGo;
    }

    public void changesCompleted() {
        // Called by whoever consumed the pending height, colour or type changes.
        pendingChanges = false;
    }
}
