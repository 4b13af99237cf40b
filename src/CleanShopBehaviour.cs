/*
 * Sends the person who holds a shop-cleaning job to that shop. The tree paths to the shop's
 * center, walks to within 0.2 of it and runs the clean action on the shop. Initialize takes the
 * shop from the job and stores the shop and its center in the data context. On finishing, the job
 * agency is told, the animation speed is set to zero and the person returns to roaming.
 */
using UnityEngine.Events;

public class CleanShopBehaviour : ExecuteJobBehaviour {
    private Shop shop;

    protected override BehaviourTree.Node setupTree() {
        return new BehaviourTree.Sequence(
            new FindBlockPathAction("shopPosition", "path", true),
            new FollowBlockPathAction("path"),
            new WalkToPositionAction("shopPosition", 0.2f, false),
            new CleanShopAction("shop")
        );
    }

    protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
        base.Initialize(isDeserialized, serializationContext);

        // This runs on every Initialize, including multiplayer restores, because the field has no
        // Serialized attribute and both panToShop and getDescription read it.
        shop = (job as CleanShopJob).shop;

        if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
            dataContext.set("shop", shop);
            dataContext.set("shopPosition", shop.centerPosition);
        }
    }

    protected override void onFinished() {
        gameController.park.jobAgency.onJobFinished(job);
        person.setAnimationSpeedFromWalkingSpeed(0f);
        person.instantlyChangeBehaviour<RoamingBehaviour>();
    }

    public override PersonStatus getStatus() {
        var status = base.getStatus();
        status.buttons = new[] {new PersonStatusButton(ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO, panToShop)};

        return status;
    }

    private void panToShop() {
        gameController.cameraController.panTo(shop.centerPosition);
    }

    public override string getDescription() {
        return I18N.GetString("Cleaning {0}", shop.getCustomizedColorizedName());
    }
}
