/*
 * Runs the shared part of a build command: the local build preview is torn down first, by removing
 * its command buffer from the main camera and destroying its leftover objects. The generic
 * subclass then gives its serialized data to the builder returned by
 * instantiateBuilderImplementation, records itself as the trigger and executes the builder.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

[Serializable]
public abstract class AbstractBaseBuildCommand : OrderedCommand, IRecycledCommand
{
    /// <summary>
    /// This field has no [SerializeField], so the serializers skip it and a preview exists only
    /// where setBuildPreviewData was called. When it is null, run does no cleanup.
    /// </summary>
    private BuildPreviewData buildPreviewData;

    [SerializeField] public byte commandID { get; set; }

    public void setBuildPreviewData(BuildPreviewData buildPreviewData)
    {
        this.buildPreviewData = buildPreviewData;
    }

    public override void run()
    {
        if (buildPreviewData == null)
        {
            return;
        }

        if (buildPreviewData.commandBuffer != null)
        {
            Camera.main.RemoveCommandBuffer(CameraEvent.AfterForwardAlpha, buildPreviewData.commandBuffer);
        }

        if (buildPreviewData.cleanedUpObjects != null)
        {
            foreach (var cleanedUpObject in buildPreviewData.cleanedUpObjects)
            {
                UnityEngine.Object.Destroy(cleanedUpObject);
            }
        }
    }

    public class BuildPreviewData
    {
        public CommandBuffer commandBuffer;
        public List<UnityEngine.Object> cleanedUpObjects;
    }
}

[Serializable]
public abstract class AbstractBuildCommand<T> : AbstractBaseBuildCommand where T : struct
{
    [SerializeField] protected T data;

    protected abstract BuilderImplementation<T> instantiateBuilderImplementation();

    public override void run()
    {
        base.run();
        
        var builder = instantiateBuilderImplementation();
        builder.data = data;
        builder.triggeredFromCommand = this;
        builder.execute();
    }
}
