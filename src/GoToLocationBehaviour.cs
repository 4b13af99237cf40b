/*
 * Walks a person to targetPosition with a two-step behaviour tree: find a block path to the target
 * and store it under "path" in the data context, then follow that path. The target is passed to
 * the tree through the data context in Initialize. Arrival triggers the person's reached-new-block
 * listeners, so arrival-driven behaviours react. The status bar gets a button that pans the camera
 * to the target.
 */
using System;
using UnityEngine;

public class GoToLocationBehaviour : TreeBehaviour {
  [NonSerialized]
  [Serialized]
  public Vector3 targetPosition;

  [NonSerialized]
  public string activityDescription = I18N.GetString("Heading somewhere...");

  /// <summary>
  /// Not serialized; reset in Initialize and set only by the path-finding success handler.
  /// </summary>
  private bool foundPath;

  protected override BehaviourTree.Node setupTree() {
    return new BehaviourTree.Sequence(
        new FindBlockPathAction("targetPosition", "path")
            .withSuccessHandler(onFoundPath),
        new FollowBlockPathAction("path")
    );
  }

  protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
    base.Initialize(isDeserialized, serializationContext);

    foundPath = false;

    // Skipped only when multiplayer state is being restored.
    if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
      dataContext.set("targetPosition", targetPosition);
    }
  }

  private void onFoundPath() {
    foundPath = true;
  }

  protected override void onFinished() {
    base.onFinished();
    // Lets listeners such as shop behaviours run their arrival logic at the destination.
    person.triggerOnReachedNewBlockListeners();
  }

  public override PersonStatus getStatus() {
    PersonStatus status = base.getStatus();
    status.buttons = new PersonStatusButton[] {
        new PersonStatusButton(ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO, panToTarget)
    };
    return status;
  }

  private void panToTarget() {
    gameController.cameraController.panTo(targetPosition, false);
  }

  public override string ToString() {
    return base.ToString() + ", going to " + targetPosition;
  }

  public override bool canUseBakedAnimations() {
    // baked animations rely on tree structure which for this behaviour depends on whether
    // the pathfinding succeeds or not -> we can't know before the pathfinding has finished
    return foundPath;
  }

  public override string getDescription() {
    // A long-term plan's description takes priority over activityDescription.
    if (person.longTermPlan == null) {
      return activityDescription;
    }

    return person.longTermPlan.getDescription();
  }
}
