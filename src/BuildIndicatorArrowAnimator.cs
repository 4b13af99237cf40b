/*
 * Moves the object back and forth along bounceTranslation around its starting local position.
 */
using UnityEngine;

public class BuildIndicatorArrowAnimator : MonoBehaviour
{
	public Vector3 bounceTranslation = Vector3.forward * 0.15f; 

	float pos;
	Vector3 startingPos;

	private void Awake()
	{
		startingPos = transform.localPosition;
	}

	// Update is called once per frame
	void Update ()
	{
		// Unscaled time keeps the motion going when the game's time scale changes. The phase
		// advances 5 radians per second, about 1.26 s per cycle.
		pos += Time.unscaledDeltaTime * 5f;
		transform.localPosition = startingPos + bounceTranslation * Mathf.Sin(pos);
	}
}
