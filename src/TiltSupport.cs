/*
 * Stretches a tilt support to a given size by scaling its middle piece and moving the bottom piece
 * and a cross beam below it. The cross beam is created on the first call and reused afterwards.
 */
using UnityEngine;

public class TiltSupport : MonoBehaviour
{
	public GameObject supportMiddle;

	public GameObject supportBottom;

	public GameObject connectionCrossBeamGO;

	public float additionalCrossBeamLength = 0.140372f;

	public float additionalCrossBeamMultiplier = 1.5f;

	public float bottomSizeY = 0.278514f;

	private GameObject connectionCrossBeam;

	public void setSize(float size)
	{
		float halfSize = size / 2f;
		float y = supportMiddle.transform.localPosition.y;
		// Example: size 4 and middle y 1 give 2 + 1 - 0.278514 + 0.210558 = 2.932044, so the
		// bottom piece sits at -1.932044.
		float middleScaleY = halfSize + y - bottomSizeY + additionalCrossBeamLength * additionalCrossBeamMultiplier;
		supportMiddle.transform.localScale = new Vector3(1f, middleScaleY, 1f);
		supportBottom.transform.localPosition = new Vector3(0f, y - middleScaleY, 0f);
		if (connectionCrossBeam == null)
		{
			connectionCrossBeam = Object.Instantiate(connectionCrossBeamGO, base.transform);
		}
		connectionCrossBeam.transform.localPosition = new Vector3(0f, y - middleScaleY - bottomSizeY + additionalCrossBeamLength * 0.5f, 0f);
	}
}
