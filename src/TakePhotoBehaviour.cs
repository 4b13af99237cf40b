using UnityEngine;

//This is put as the current behaviour when the person is taking a photograph to make them stand still.
//After a few seconds it will change to the RoamingBehaviour again.
public class TakePhotoBehaviour : PersonBehaviour {

    /// <summary>
    /// In multiplayer loads, pose and timer come from the save; only the animation is replayed for
    /// visible guests.
    /// </summary>
    protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
        base.Initialize(isDeserialized, serializationContext);
        if (!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
            person.velocity = Vector3.zero;
            person.setAnimationSpeedFromWalkingSpeed(0);
            if(person.currentBlock is Path) {
                if((person.currentBlock as Path).hasPhotoSpots()) {
                    PhotoSpot photoSpot = (person.currentBlock as Path).getPhotoSpot();
                    if (SerializedMonoBehaviour.exists(photoSpot)) {
                        person.currentRotation = Quaternion.LookRotation(photoSpot.logicTransform.position - person.currentPosition, Vector3.up);
                    }
                }
            }

            waitForAnimation(Guest.animationTakePhoto, 1);
        }
        if (person.isVisible) {
            ExecuteOnMainThread.add<ActionAnimatorPlay>().set(person.animator, Guest.animationTakePhoto);
            // Nausea is reset on the animator so the photo pose plays without a sick blend.
            ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(person.animator, Person.animationParamNausea, 0f);
        }
    }

    public override void tick(float deltaTime) {
        base.tick(deltaTime);
        if (person.isVisible) {
            person.interpolateMovement();
        }
        
        if(isWaitingForAnimation()) {
            return;
        }
        // Returns to roaming once the photo animation has finished.
        person.changeToRoamingBehaviour();
    }

    /// <summary>
    /// Disallows arm posing while taking a photo
    /// </summary>
    public override bool canPoseArms() {
        return false;
    }

    public override int getTickInterval() {
        return 25;
    }

    public override string getDescription() {
        return I18N.GetString("Taking a photo");
    }
}
