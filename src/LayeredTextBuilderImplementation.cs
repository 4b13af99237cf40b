/*
 * Turns LayeredTextBuildCommand data into a placed layered text. Text, size and font are applied
 * before Initialize and colors after it. The deco's spawn animation is started with the ghost's
 * velocity once the object has started.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Mathematics;

public class LayeredTextBuilderImplementation : BuilderImplementation<LayeredTextBuildCommand.Data>
{
    protected override GameObject getDefaultSpawnParticles()
    {
        return ScriptableSingleton<AssetManager>.Instance.plopParticlesSmallGO;
    }
    
    
    protected override void startAnimateSpawn(BuildableObject builtObject)
    {
        builtObject.OnStarted += delegate { (builtObject as Deco).startAnimateSpawn(data.ghostVelocity); };
    }
    
    protected override IEnumerable<BuildableObject> build()
    {
        LayeredText layeredText =  ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<LayeredText>(data.referenceName);
        
        layeredText.transform.position = data.position;
        // The command stores angles in degrees, so they are converted to radians. ZXY is the same
        // rotation order Unity uses for its euler angles.
        layeredText.transform.rotation = quaternion.Euler(data.eulerAngles * Mathf.Deg2Rad, math.RotationOrder.ZXY);
        layeredText.text = data.text;
        layeredText.customSize.setValue(data.size);
        layeredText.fontIndex = data.fontIndex;
        layeredText.Initialize();
        
        // Colors are applied only when the command carries them; otherwise the prefab's own colors
        // remain.
        if (data.colors != null)
        {
            layeredText.customColors.setColors(data.colors, false);
        }
        
        yield return layeredText;
    }

    protected override float getGhostOffsetY()
    {
        return 0;
    }
}
