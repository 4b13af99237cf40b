/*
 * Sets one terrain type over the rectangle fromX..toX by fromZ..toZ by passing the stored bounds
 * and type to the park's setTerrainTextureSubRectangle. Unlike the batch command, it sends a whole
 * area as four floats and a type instead of packed triangles.
 */
using System;
using UnityEngine;

[Serializable]
public class TerrainChangeTypeCommand : OrderedCommand {
    [SerializeField]
    float fromX, toX, fromZ, toZ;

    [SerializeField]
    int terrainType;

    public override bool triggerOnReceive() {
        return true;
    }

    public override bool triggerOnSend() {
        return true;
    }

    public TerrainChangeTypeCommand() {
    }

    public TerrainChangeTypeCommand(float fromX, float toX, float fromZ, float toZ, int terrainType) {
        this.fromX = fromX;
        this.toX = toX;
        this.fromZ = fromZ;
        this.toZ = toZ;
        this.terrainType = terrainType;
    }

    public override void run() {
        GameController.Instance.park.setTerrainTextureSubRectangle(fromX, toX, fromZ, toZ, terrainType);
    }
}
