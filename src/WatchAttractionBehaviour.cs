/*
 * Has a guest step to a free edge of the current path tile, face a watched position and watch an
 * attraction. The guest sometimes cheers when a train's first car enters a watched track segment.
 * Initialize picks the spot and writes tilePosition, rotation and watchedPosition into dataContext
 * for the tree. The tree sets inPosition before watching, which the cheer handler checks. Leaving
 * unsubscribes, logs the experience and queues fading out head tracking. On finishing, the guest
 * may plan to ride the attraction.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class WatchAttractionBehaviour : TreeBehaviour {
	[SerializedReference, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
	public Attraction attraction;

	/// <summary>
	/// Not marked for serialization; it is expected to be assigned before the behaviour starts.
	/// </summary>
	public Vector3 watchedPosition;
	public TrackSegment4 watchedTrackSegment;

	/// <summary>
	/// Kept so its stopLookAround can be queued when leaving.
	/// </summary>
	private WatchAttractionAction watchAttractionAction;

	protected override BehaviourTree.Node setupTree() {
		watchAttractionAction = new WatchAttractionAction("watchedPosition");
		return new BehaviourTree.Sequence(
			new WalkToPositionAction("tilePosition", 0.1f),
			new RotateToQuaternionAction("rotation"),
			new SetDataContextValueAction("inPosition", true),
			watchAttractionAction);
	}

	protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
		base.Initialize(isDeserialized, serializationContext);
		
		Path path = person.currentBlock as Path;
		// Without an attraction, or when not standing on a path, the behaviour fails at once.
		if (!attraction.exists() || !path.exists()) {
			onFailed();
			return;
		}
		
		if(!isDeserialized || !serializationContext.isContext(SerializationContext.Context.Multiplayer)) {
			Vector3 pos = person.currentBlock.centerPosition;
			// A random start side spreads watchers over different edges of the tile.
			int startSide = RandomGenerator.Instance().Range(0, 4);
			bool foundSpotNearAttachments = false;

			for (int i = 0; i < 4; i++) {
				int side = (i + startSide) % 4;

				// The first side with neither attachment nor connection wins: 0.35 towards that
				// edge plus a random shift of up to 0.35 along it.
				if (!path.hasAttachmentOnSide(side) && !path.isConnectedOnSide(side)) {
					pos = person.currentBlock.centerPosition + Block.attachmentDirections[side] * 0.35f + Block.attachmentDirections[(side + 1) % 4] * RandomGenerator.Instance().Range(-0.35f, 0.35f);
					foundSpotNearAttachments = true;
					break;
				}
			}

			// If every side is taken, the guest stands at the corner between startSide and the
			// next side.
			if (!foundSpotNearAttachments) {
				pos = person.currentBlock.centerPosition + Block.attachmentDirections[startSide] * 0.35f + Block.attachmentDirections[(startSide + 1) % 4] * 0.35f;
			}
			
			dataContext.set("tilePosition", pos);
			
			Vector3 v = watchedPosition - pos;
			// Flattening y keeps the rotation horizontal even when the watched point is higher or
			// lower.
			v.y = 0;
			dataContext.set("rotation", Quaternion.LookRotation(v));
			dataContext.set("watchedPosition", watchedPosition);
			person.setCooldownOn(Person.Cooldown.COOLDOWN_WATCH_ATTRACTION, 120);
		}

		if (watchedTrackSegment != null) { // is null when deserializing, but we onlyreact to ::0 seats which wont be seats when we are deserializing
			watchedTrackSegment.OnCarEnters += onCarEntersWatchedTrackSegment;
		}
	}

	private void onCarEntersWatchedTrackSegment(Train train, int carIndex) {
		// Cheers only when visible, for the leading car, once the guest is in position, and with
		// one chance in six.
		if (person.isVisible && carIndex == 0 && Random.Range(0, 6) == 0 && dataContext.get<bool>("inPosition")) {
			person.animator.Play(Person.animationCheer);
			person.voiceContainer.cheer.playFlat(person.transform);
		}
	}

	public override void onChangeAwayFromThisBehaviour() {
		base.onChangeAwayFromThisBehaviour();
		if (watchedTrackSegment != null) {
			// Unsubscribes the same handler that Initialize added.
			watchedTrackSegment.OnCarEnters -= onCarEntersWatchedTrackSegment;
		}

		if (attraction.exists())
			person.experienceLog.addExperience(new WatchedAttractionExperience(person.interpolatedPosition, attraction));
		
		// Animator work is queued onto the main thread; the look-around also stops when the watch is
		// left before it has finished.
		ExecuteOnMainThread.add(watchAttractionAction.stopLookAround);
		ExecuteOnMainThread.add(stopTracking);
	}

	private void stopTracking() {
		if (person.animator != null && person.animator.GetLayerWeight(Person.animationHeadLayerIndex) != 0) {
			// A fade is started only if the head layer still has weight.
			person.StartCoroutine(stopTrackingAnim());
		}
	}

	private IEnumerator stopTrackingAnim() {
		var t = 0f;
		while (t < 1) {
			// t rises by twice deltaTime, so the Hermite fade from 1 to 0 takes about half a
			// second.
			t = Mathf.Clamp01(t + Time.deltaTime * 2);
			person.animator.SetLayerWeight(Person.animationHeadLayerIndex, Mathfx.Hermite(1, 0, t));
			yield return null;
		}

		// Head angles are zeroed only after the fade finishes.
		person.animator.SetFloat(Person.animationParamHeadVertical, 0);
		person.animator.SetFloat(Person.animationParamHeadHorizontal, 0);
	}

	protected override void startNextBehaviourOnFinished() {
		float time;
		Queue path;
		bool isFinalAttraction;
		// A reachable attraction wins a ride plan when a random value falls below its interest.
		if (attraction.exists() && ((Guest)person).canHeadFor(attraction, out time, out path, out isFinalAttraction)) {
			if (RandomGenerator.Instance().value < attraction.gaugeInterest(person)) {
				person.startLongTermPlan(new GoOnAttractionPlan(person, attraction));
				return;
			}
		}

		// A closed attraction only leaves a hopeful thought before the default follow-up.
		if (attraction.exists() && !attraction.isOpened()) {
			person.think(new Thought(I18N.GetString("I can't wait until {0} is opened!", attraction.getCustomizedColorizedName()), Thought.Emotion.HAPPY, attraction));
		}

		base.startNextBehaviourOnFinished();
	}

	public override string getDescription() {
		if (!attraction.exists()) { // crash behiaviour?
			return base.getDescription();
		}
		
		if (attraction.isBeingEdited) {
			return I18N.GetString("Watching the construction of {0}", attraction.getCustomizedColorizedName());
		}

		return I18N.GetString("Watching {0}", attraction.getCustomizedColorizedName());
	}
}
