/*
 * Pipette button for existing buildable objects. When an object is picked it opens the
 * path-attachments builder tab for a PathAttachment and the deco builder tab for anything else,
 * starts a builder for the object's prefab, and copies the picked object's facing, raised height,
 * settings and data onto the builder's ghost. The builder is kept in a field and destroyed on
 * disable, on destroy or on the next pipette click. The tab references are looked up in Start, so
 * a pick must not arrive before Start has run.
 */
using Parkitect.UI;
using UnityEngine;

namespace Parkitect.UI
{
    public class ObjectPipetteButton : AbstractPipetteButton<ObjectPipetteTool>
    {
        /// <summary>
        /// The builder started by the last pick; isInUse treats it being the active mouse tool as
        /// the button being in use.
        /// </summary>
        private Builder builder;

        private DecoBuilderTab decoBuilderTab;

        private PathAttachmentsBuilderTab pathAttachmentsBuilderTab;

        public UITabGroup tabGroup;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (builder != null)
            {
                Destroy(builder.gameObject);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (builder != null)
            {
                Destroy(builder.gameObject);
            }
        }
        
        protected override void onObjectSelected(BuildableObject buildableObject)
        {
            // stop builder so that builderCopySettingsFrom does not trigger decopath deletion
            pathAttachmentsBuilderTab.stopBuilder();
            decoBuilderTab.stopBuilder();

            // The prefab is fetched by reference name so the builder creates a new instance of the
            // same asset rather than reusing the picked object.
            BuildableObject prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab<BuildableObject>(buildableObject.getReferenceName());

            BuilderTab builderTab = null;
            if (buildableObject is PathAttachment)
            {
                tabGroup.openTab(pathAttachmentsBuilderTab.transform);
                builderTab = pathAttachmentsBuilderTab;
            }
            else
            {
                tabGroup.openTab(decoBuilderTab.transform);
                builderTab = decoBuilderTab;
            }

            if (builderTab != null)
            {
                builderTab.navigateTo(buildableObject);
                builder = builderTab.startBuilderFor(prefab);
            }
            else
            {
                builder = prefab.instantiateBuilder();
            }

            // Orientation and height come from the picked object's transform before
            // copySettingsFrom, so the ghost faces the same way and stays at the picked height
            // when raised.
            builder.snapRotation(buildableObject.transform.forward);
            builder.setFixedGhostHeightIfRaised(buildableObject.transform.position);
            builder.copySettingsFrom(buildableObject);

            BuildableObject ghostObject = builder.getBuiltObject();
            // After the builder's settings, the picked object's own data is copied onto the ghost
            // via copyFrom.
            copyBuildableObject(buildableObject, ghostObject);
        }

        protected override void Start()
        {
            base.Start();
            // Passing true includes inactive children, since the builder tabs may be closed when
            // the window starts.
            pathAttachmentsBuilderTab = parentWindow.GetComponentInChildren<PathAttachmentsBuilderTab>(true);
            decoBuilderTab = parentWindow.GetComponentInChildren<DecoBuilderTab>(true);
        }

        private BuildableObject copyBuildableObject(BuildableObject from, BuildableObject to)
        {
            to.copyFrom(from);
            return to;
        }

        public void objectPipetteButtonClick()
        {
            // The previous builder is destroyed and cleared before the pipette starts, so only one
            // builder from this button exists at a time.
            if (builder != null)
            {
                Destroy(builder.gameObject);
                builder = null;
            }

            pipetteButtonClick();
        }

        public override bool isInUse()
        {
            return base.isInUse() || GameController.Instance.isActiveMouseTool(builder);
        }
    }
}
