using System;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// Person walks to a free edge of its path tile, turns toward the show and watches; cheers are
/// driven by the launcher event rather than the tree.
/// </summary>
public class WatchFireworksBehaviour : TreeBehaviour {
    public EffectBox effectBox;
    public Vector3 watchedPosition;
    public EffectFireworksLauncher watchedFireworksLauncher;
    
    private float lastCheerTime;

    private WatchFireworksAction watchFireworksAction;

    protected override BehaviourTree.Node setupTree() {
        watchFireworksAction = new WatchFireworksAction("watchedPosition", "effectBox");
        return new BehaviourTree.Sequence(
            new WalkToPositionAction("tilePosition", 0.15f, false),
            new RotateToQuaternionAction("rotation"),
            new SetDataContextValueAction("inPosition", true),
            watchFireworksAction
        );
    }

    protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
        base.Initialize(isDeserialized, serializationContext);

        var currentPath = person.currentBlock as Path;
        if (!SerializedMonoBehaviour.exists(effectBox) || !SerializedMonoBehaviour.exists(currentPath)) {
            onFailed();
            return;
        }
        
        // In a multiplayer load the data context and cooldown come from the save, so picking a
        // fresh random spot here would desync the peers.
        if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
            Vector3 tilePosition = person.currentBlock.centerPosition;
            Quaternion rotation;
            
            // try to select a position within the block the person is on
            var randomOffsets = RandomGenerator.Instance().Range(0, 4);
            bool positionFound = false;
            for (int i = 0; i < 4; i++) {
                var border = (i + randomOffsets) % 4;
                // Sides with an attachment or a connected path are skipped so the person never
                // stands on a walkway or inside a bench or lamp.
                if (currentPath.hasAttachmentOnSide(border) || currentPath.isConnectedOnSide(border))
                    continue;

                // position in the middle of the border plus/minus some offset but clamped inside the current tile
                tilePosition = person.currentBlock.centerPosition
                               + Block.attachmentDirections[border] * 0.35f
                               + Block.attachmentDirections[(border + 1) % 4] * RandomGenerator.Instance().Range(-0.35f, 0.35f);
                positionFound = true;
                break;
            }

            // fallback if no free side was found
            if (!positionFound) {
                // Corner between the random side and the next one, 0.35 along each axis, so the
                // spot stays inside the tile even when every side is taken.
                tilePosition = person.currentBlock.centerPosition 
                               + Block.attachmentDirections[randomOffsets] * 0.35f
                               + Block.attachmentDirections[(randomOffsets + 1) % 4] * 0.35f;
            }
            
            dataContext.set("tilePosition", tilePosition);
            
            var direction = watchedPosition - tilePosition;
            // Flattened so the person turns only around the vertical axis; fireworks above would
            // otherwise tilt the body upward.
            direction.y = 0;
            
            rotation = Quaternion.LookRotation(direction);
            dataContext.set("rotation", rotation);
            dataContext.set("watchedPosition", watchedPosition);
            dataContext.set("effectBox", effectBox);
            
            // 120 is in the same units as the other cooldowns; it keeps the person from starting
            // another show right after this one.
            person.setCooldownOn(Person.Cooldown.COOLDOWN_WATCH_FIREWOKRS, 120*1);
        }
        
        // Subscribed on every start, including loads, because the event handler is not saved; it
        // is removed again when the behaviour ends.
        if (watchedFireworksLauncher != null)
            watchedFireworksLauncher.OnFireworksLaunched += onFireworksLaunched;
    }

    private void onFireworksLaunched(EffectRunner.ExecutionHandle executionHandle, FireworksLaunch.LaunchHandle launchHandle) {
        // Cheers at most once per 10 park-time units, on roughly one launch in six, only when
        // visible and already standing at the watching spot.
        if (!person.isVisible || ParkInfo.ParkTime <= lastCheerTime + 10 || RandomGenerator.Instance().Range(0, 6) != 0 || !dataContext.get<bool>("inPosition"))
            return;
        
        lastCheerTime = ParkInfo.ParkTime;
        
        person.animator.Play(Person.animationCheer);
        person.voiceContainer.cheer.playFlat(person.transform);
    }

    public override void onChangeAwayFromThisBehaviour() {
        base.onChangeAwayFromThisBehaviour();

        if (watchedFireworksLauncher != null)
            watchedFireworksLauncher.OnFireworksLaunched -= onFireworksLaunched;

        if(SerializedMonoBehaviour.exists(effectBox))
            person.experienceLog.addExperience(new WatchedFireworksExperience(person.currentPosition, effectBox));
        
        if (RandomGenerator.Instance().Range(0, 5) == 0)
            person.think(new Thought(I18N.GetString("Wow!"), Thought.Emotion.HAPPY));
        
        // Deferred because the animator may only be touched on the Unity main thread; the
        // look-around also stops when the watch is left before it has finished.
        ExecuteOnMainThread.add(watchFireworksAction.stopLookAround);
        ExecuteOnMainThread.add(stopTracking);
    }
    
    // this method can only be called in the actual unity main thread
    // it exists to move the stopTracking coroutine from person.startCoroutine so that the disabled person can become enabled again 
    // (the disabled person updating the animator can cause problems with the controller that is being set up later)
    private void stopTracking() {
        if (person.animator != null && person.animator.GetLayerWeight(Person.animationHeadLayerIndex) != 0.0f)
            person.StartCoroutine(stopTrackingAnim());
    }
    
    private System.Collections.IEnumerator stopTrackingAnim() {
        var t = 0.0f;
        while (t < 1.0f) {
            // Doubling deltaTime makes the head-look layer fade from 1 to 0 in about half a
            // second.
            t = Mathf.Clamp01(t + Time.deltaTime * 2f);
            person.animator.SetLayerWeight(Person.animationHeadLayerIndex, Mathfx.Hermite(1, 0, t));
            yield return null;
        }

        person.animator.SetFloat(Person.animationParamHeadVertical, 0f);
        person.animator.SetFloat(Person.animationParamHeadHorizontal, 0f);
    }

    public override string getDescription() {
        if (!SerializedMonoBehaviour.exists(effectBox))
            return base.getDescription();

        return I18N.GetString("Watching {0}", effectBox.getCustomizedColorizedName());
    }
}
