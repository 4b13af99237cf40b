/*
 * A short-lived object that rises one unit from its spawn point over half a second of game time.
 * It wobbles sideways and turns its forward axis away from the camera each frame, then destroys
 * itself.
 */
using UnityEngine;

namespace Parkitect.UI {
	public class PersonGhost : MonoBehaviour {

		private Vector3 startPos;
		private float t;

		void Start() {
			// Setting parent this way keeps the world position, so the spawn point recorded next
			// is unchanged.
			transform.parent = GameController.Instance.park.unclassifiedParent.transform;
			this.startPos = transform.position;
			updatePosition();
		}

		void Update() {
			updatePosition();
			t = Mathf.Clamp01(t + Time.deltaTime * 2f);

			Vector3 position = transform.position;
			position.y = startPos.y + Mathfx.Hermite(0f, 1f, t);
			// x and z share one sine with a 1 s period and amplitude 0.1, so the wobble runs
			// diagonally; game time is used, so it pauses with the game.
			position.x = startPos.x + Mathf.Sin(Time.time * Mathf.PI * 2f) * 0.1f;
			position.z = startPos.z + Mathf.Sin(Time.time * Mathf.PI * 2f) * 0.1f;
			transform.position = position;

			if(t >= 1f) Destroy(gameObject);
		}

		void updatePosition() {
			transform.forward = transform.position - Camera.main.transform.position;
		}
	}
}
