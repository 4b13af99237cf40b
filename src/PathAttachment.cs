/*
 * Implements an object placed on a path. It registers itself with that path when initialized and
 * tells the path when it is killed. Vandalizing and repairing flip hasBeenVandalized, refresh the
 * tilt, mesh and lights through updateVandalizedState, and ask the path to recount its vandalized
 * objects. Repair also charges the real price. The class also supplies research metadata, and its
 * availability depends on scenario research.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[SerializedPosition]
[SerializedRotation]
public class PathAttachment : BuildableObject, IResearchable, EffectDecoObject.IEffectDecoObjectProperties
{
    [DecoResearchCategoryProperty]
    public string researchPackage = "uncategorized";

    public bool canBuildOnSlopes;
    public bool canBuildOnQueues;
    public bool canBuildAcrossPaths;
    /// <summary>
    /// Set only through attachToPath.
    /// </summary>
    [SerializedReference]
    public Path path { get; private set; }
    public Mesh brokenModel;
    public CaldavoEvent vandalizeSound = new CaldavoEvent();
    /// <summary>
    /// Left out of saves while false, and never written into blueprints.
    /// </summary>
    [Serialized]
    [DontSerializeIfValue(false)]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    public bool hasBeenVandalized { get; private set; }

    private List<ChunkedMesh> chunkedMeshes = new List<ChunkedMesh>(1);
    private List<LightController> lightControllers = new List<LightController>(1);
    /// <summary>
    /// Keeps the mesh that brokenModel replaced, so repairing can put it back.
    /// </summary>
    private Mesh originalMesh;

    [HideInInspector]
    [Serialized]
    [DontSerializeIfValue(false)]
    public bool decoEffectEnabledAsDefault;

    public override void Initialize()
    {
        base.Initialize();

        // Preview instances are not added to the path's attachment list.
        if (!isPreview)
        {
            if (path != null) path.addAttachment(this);
        }

        // This runs for previews too, so a loaded vandalized attachment shows up broken right
        // away.
        updateVandalizedState();
    }

    public virtual void onPositionedOnPath()
    {
        updateLogicTransform();
    }

    protected override void onKill()
    {
        base.onKill();

        if (path != null)
        {
            path.onAttachmentRemoved(this);
        }
    }

    public bool getEffectDefaultEnabled()
    {
        return this.decoEffectEnabledAsDefault;
    }

    public void setEffectDefaultEnabled(bool enabled)
    {
        this.decoEffectEnabledAsDefault = enabled;
    }

    public void attachToPath(Path path)
    {
        this.path = path;
    }

    public override SerializedMonoBehaviour getRootObject(ObjectSelectionTool.SelectionType selectionType)
    {
        // Unattached objects cannot be selected. Bulldozing picks the attachment itself, and other
        // selection types pick the path's root object.
        if(path == null) return null;
        if (selectionType == ObjectSelectionTool.SelectionType.Bulldozing) return this;
        return path.getRootObject(selectionType);
    }

    public virtual int getFacingDirection()
    {
        return 1;
    }

    public virtual bool isVandalizable()
    {
        return true;
    }

    public virtual bool canBeVandalized()
    {
        // All three must hold: not already vandalized, vandalizable, and standing on terrain owned
        // by the park.
        return !hasBeenVandalized && isVandalizable() && GameController.Instance.park.getTerrain(logicTransform.position).BelongsToPark;
    }

    public virtual void vandalize()
    {
        // The guard makes repeat calls do nothing, so the recount and the sound happen once per
        // vandalism.
        if (!hasBeenVandalized)
        {
            hasBeenVandalized = true;
            updateVandalizedState();

            // path is used without a null check, so the attachment must be attached before it is
            // vandalized.
            path.updatedVandalizedObjectsCount();

            vandalizeSound.playFlat(transform);
        }
    }

    public virtual void repair()
    {
        if (hasBeenVandalized)
        {
            hasBeenVandalized = false;
            // The price is booked as a negative construction transaction. For example,
            // getRealPrice of 20 gives a -20 transaction and a label showing -20.
            float price = getRealPrice();
            gameController.park.parkInfo.moneyTransaction(-price, MonthlyTransactions.Transaction.CONSTRUCTION);
            updateVandalizedState();

            path.updatedVandalizedObjectsCount();

            //vandalism repair particles effect
            GameObject vandalismRepairParticlesEffect = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.pathAttachmentRepairParticlesGO);
            vandalismRepairParticlesEffect.transform.parent = transform;
            vandalismRepairParticlesEffect.transform.localPosition = Vector3.zero;
            vandalismRepairParticlesEffect.transform.localRotation = Quaternion.identity;
            // The effect is parented to the attachment and removed after 10 seconds.
            UnityEngine.Object.Destroy(vandalismRepairParticlesEffect, 10f);

            ScriptableSingleton<SoundAssetManager>.Instance.vandalismRepairSound.playFlat(transform);

            Parkitect.UI.MoneyLabel moneyLabel = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
            moneyLabel.worldPosition = transform.position;
            moneyLabel.setMoney(-price);
            moneyLabel.floatAwaySlow();
        }
    }

    public virtual bool canBeUsed()
    {
        return !hasBeenVandalized;
    }

    protected virtual void updateVandalizedState()
    {
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        if (hasBeenVandalized)
        {
            // The tilt starts from the logic rotation, so it never stacks on an earlier tilt. X
            // gets 4 to 10 degrees and Y gets 4 to 8 degrees, each with a random sign, and Z gets
            // -5 to 5 degrees, all from the non-synchronized generator.
            transform.rotation = logicTransform.rotation;
            transform.Rotate(
                RandomGenerator.NonSynchronized.Range(4f,10f) * (RandomGenerator.NonSynchronized.value > 0.5f ? 1 : -1),
                RandomGenerator.NonSynchronized.Range(4f,8f) * (RandomGenerator.NonSynchronized.value > 0.5f ? 1 : -1),
                RandomGenerator.NonSynchronized.Range(-5f,5f));

            if (brokenModel != null && meshFilter != null)
            {
                // The current mesh is saved before the broken model replaces it.
                originalMesh = meshFilter.sharedMesh;
                meshFilter.sharedMesh = brokenModel;
            }
        }
        else
        {
            transform.rotation = logicTransform.rotation;
            // The mesh is restored only if one was swapped out earlier.
            if (originalMesh != null) {
                meshFilter.sharedMesh = originalMesh;
            }
        }
        
        GetComponentsInChildren(chunkedMeshes);
        foreach (ChunkedMesh chunkedMesh in chunkedMeshes)
        {
            chunkedMesh.enabled = !chunkedMesh.enabled; // forces an update
            // The second toggle returns enabled to its starting value.
            chunkedMesh.enabled = !chunkedMesh.enabled;
            
        }
        
        GetComponentsInChildren(lightControllers);
        foreach (LightController lightController in lightControllers)
        {
            // Only lights whose nearest serialized owner is this object are changed. Lights inside
            // nested serialized objects are skipped.
            if (lightController.GetComponentInParent<SerializedMonoBehaviour>() != this) continue;
            lightController.setIsBroken(hasBeenVandalized);
        }
    }

    public override Builder instantiateBuilder()
    {
        // The shared path attachment builder is instantiated and told to build this object.
        Builder builder = Instantiate((Builder)ScriptableSingleton<AssetManager>.Instance.pathAttachmentBuilderGO);
        builder.setBuiltObject(this);
        return builder;
    }

    public ResearchCategoryType getResearchCategory()
    {
        return ResearchCategoryType.DECO;
    }

    public string getResearchReferenceName()
    {
        return this.researchPackage;
    }

    public string getResearchName()
    {
        return I18N.GetString(this.researchPackage);
    }

    public bool isResearchableInPark()
    {
        return DLC.isOwnedAndEnabledInCurrentPark(this.dlcID);
    }

    public override bool isAvailable() {
        if(!base.isAvailable()) return false;
        // The object is available if the base check passes and any one of these holds: there is no
        // scenario, this research package is unlocked, or the scenario editor is open.
        return GameController.Instance?.park?.scenario == null || GameController.Instance.park.scenario.research.isUnlocked(getResearchReferenceName()) || GameController.Instance.isInScenarioEditor;
    }
}
