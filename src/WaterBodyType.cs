/*
 * Asset entry giving the look and the drowning effects for one WaterBody.BodyType, gated by a DLC
 * id. WaterBody picks the entry whose bodyType matches and whose DLC is available.
 */
using System;
using UnityEngine;

[Serializable]
public class WaterBodyType {
    public string name;
    public int sortOrder;
    public Texture2D bodyTexture;
    public Material material;
    public Material edgeMaterial;
    public ParticleSystem drowningSplashdownGo;
    public ParticleSystem drowningSplashesGo;
    public WaterBody.BodyType bodyType;
    public DLC_ID dlc;

    public string getName() {
        return I18N.GetString(name);
    }
}
