/*
 * Builds a batch of objects from the settings in data and turns each one from a preview into a
 * real, saved object. execute pulls instances lazily from the subclass's build iterator. Each
 * instance clears objects it overlaps, is charged to the park's money, raises the build events and
 * is given a drop animation whose end plays the shockwave, dust and sound. After the whole batch,
 * a money label showing the summed price may float up at the first built object.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BuilderImplementation<T> where T : struct {
    //if we want to remember the build action
    public AbstractBuildCommand<T> triggeredFromCommand;
    public T data;

    protected abstract IEnumerable<BuildableObject> build();

    /// <summary>
    /// Because build() is an iterator, each instance is finished here before the next one is
    /// produced, so later objects see earlier ones already placed and their colliders already
    /// cleared.
    /// </summary>
    public void execute() {
        var builtObjectInstances = new List<BuildableObject>();
        foreach (var instance in build()) {
            if (instance == null) {
                continue;
            }

            instance.destructCollidingObjects();

            builtObjectInstances.Add(instance);

            handleOnBuild(instance);
            onAfterBuild(instance);
            InternalEventManager.Instance.RaiseOnObjectBuilt(instance);
        }

        onAfterBuild(builtObjectInstances);
    }

    protected virtual void onAfterBuild(BuildableObject builtObjectInstance) {
        EventManager.Instance.RaiseOnBuildableObjectBuilt(builtObjectInstance);

        InternalEventManager.Instance.RaiseOnBuildableObjectTriggeringNoPauseGoalFailBuilt(builtObjectInstance);
    }

    protected virtual void onAfterBuild(List<BuildableObject> builtObjectInstances) {
        // The label is shown only when at least one object was built, the command is not flagged
        // isOwnCommand and the scenario editor is not open.
        if (builtObjectInstances.Count <= 0 || triggeredFromCommand.isOwnCommand ||
            GameController.Instance.isInScenarioEditor) {
            return;
        }

        float totalPrice = 0f;

        for (int i = 0; i < builtObjectInstances.Count; i++) {
            totalPrice += builtObjectInstances[i].getRealPrice();
        }

        // The label sums getRealPrice, while the charge in handleOnBuild goes through
        // calculateBuildingCosts, which subclasses may override.
        var instance = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
        instance.screenOffset = Builder.moneyLabelScreenOffset;
        instance.setMoney(-totalPrice);
        instance.worldPosition = builtObjectInstances[0].transform.position;
        instance.floatAwayFast();
    }

    public virtual float calculateBuildingCosts(BuildableObject builtObject) {
        return builtObject.getRealPrice();
    }

    protected virtual float getGhostOffsetY() {
        return 0.2f;
    }

    protected void handleOnBuild(BuildableObject builtObjectInstance) {
        builtObjectInstance.gameObject.SetActive(true);

        //subtract building costs
        var buildCost = -calculateBuildingCosts(builtObjectInstance);
        GameController.Instance.park.parkInfo.moneyTransaction(buildCost, MonthlyTransactions.Transaction.CONSTRUCTION);

        // Clearing both flags makes the object save with the park and stop acting as a placement
        // preview.
        builtObjectInstance.dontSerialize = false;
        builtObjectInstance.isPreview = false;

        // The spawn handlers are subscribed before onBuild runs, so they are in place whether
        // OnStarted fires during onBuild or later.
        startAnimateSpawn(builtObjectInstance);

        builtObjectInstance.onBuild(triggeredFromCommand);
    }

    //called before drop animation starts
    protected virtual void onSpawnAnimationStarted(BuildableObject builtObjectInstance) { }

    protected virtual float getShockAmount(BuildableObject builtObjectInstance) {
        return 0.3f;
    }

    protected virtual float getShakeAmount(BuildableObject builtObjectInstance) {
        return 0.03f;
    }

    protected virtual CaldavoEvent getDefaultSpawnSound() {
        return null;
    }

    protected virtual GameObject getDefaultSpawnParticles() {
        return null;
    }

    protected virtual void spawnDust(BuildableObject builtObjectInstance, Vector3 position) {
        var prefab = getDefaultSpawnParticles();
        if (prefab == null) return;
        
        var go = UnityEngine.Object.Instantiate(prefab);
        go.transform.position = position;
    }

    protected virtual void playSpawnSound(BuildableObject builtObject) {
        // A sound set on the object takes precedence; otherwise the default is used, and the base
        // default is null, so nothing plays.
        if (!builtObject.spawnSound.isUnset()) {
            builtObject.spawnSound.play2D(-1f);
        }
        else {
            getDefaultSpawnSound()?.play2D(-1f); 
        }
    }

    /// <summary>
    /// The drop animation is added only once the object raises OnStarted. It begins at the ghost's
    /// Y offset, 0.2 by default, and its end triggers the shockwave, dust and sound; the camera
    /// shake happens only for commands flagged isOwnCommand.
    /// </summary>
    protected virtual void startAnimateSpawn(BuildableObject builtObjectInstance) {
        builtObjectInstance.OnStarted += () => {
            onSpawnAnimationStarted(builtObjectInstance);
            DropAnimator dropAnimator = builtObjectInstance.gameObject.AddComponent<DropAnimator>();
            dropAnimator.offsetY = getGhostOffsetY();
            dropAnimator.OnAnimationFinished += () => {
                ShockwaveController.Instance.addShockwave(builtObjectInstance.transform.position,
                    getShockAmount(builtObjectInstance), true);
                spawnDust(builtObjectInstance, builtObjectInstance.transform.position);
                playSpawnSound(builtObjectInstance);
                if (triggeredFromCommand.isOwnCommand) {
                    GameController.Instance.cameraController.shake(0.25f, getShakeAmount(builtObjectInstance));
                }
            };
        } ;
    }
}
