/*
 * Builds one path attachment from PathAttachmentBuildCommand data. It resolves the path by ID, and
 * if the path is missing it logs a warning and yields nothing. Otherwise it orients the prefab
 * along the side's outward direction times its facing factor, attaches and initializes it, then
 * applies any colors. After the base spawn animation, a ForwardWiggleAnimator is added once the
 * object starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PathAttachmentBuilderImplementation : BuilderImplementation<PathAttachmentBuildCommand.Data>
{
    protected override GameObject getDefaultSpawnParticles()
    {
        return ScriptableSingleton<AssetManager>.Instance.plopParticlesSmallGO;
    }

    protected override void startAnimateSpawn(BuildableObject builtObject)
    {
        base.startAnimateSpawn(builtObject);
        
        builtObject.OnStarted += delegate
        {
            builtObject.gameObject.AddComponent<ForwardWiggleAnimator>();
        };
    }

    protected override float getShakeAmount(BuildableObject builtObjectInstance)
    {
        return 0.005f;
    }

    protected override IEnumerable<BuildableObject> build()
    {
        Path attachToPath = GameController.Instance.getSerializedObject<Path>(data.pathID);

        if (attachToPath == null)
        {
            Debug.LogWarning(string.Format("No path with id {0} found", data.pathID));
            yield break;
        }
        
        PathAttachment pathAttachment = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<PathAttachment>(data.referenceName);
        
        pathAttachment.transform.forward = attachToPath.getAttachmentForward(data.side) * pathAttachment.getFacingDirection();
        pathAttachment.attachToPath(attachToPath);
        pathAttachment.Initialize();
        
        if (data.colors != null)
        {
            // The null-conditional skips coloring for prefabs that have no CustomColors component.
            pathAttachment.GetComponent<CustomColors>()?.setColors(data.colors, false);
        }

        yield return pathAttachment;
    }
}
