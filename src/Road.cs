/*
 * On start, clears ground decorators from the two terrain cells half a unit behind the road and
 * half a unit to either side.
 */
using UnityEngine;

public class Road : MonoBehaviour
{
	private void Start()
	{
		Park park = GameController.Instance.park;
		park.getTerrain(transform.position - transform.forward * 0.5f + transform.right * 0.5f).removeGroundDecorators();
		park.getTerrain(transform.position - transform.forward * 0.5f - transform.right * 0.5f).removeGroundDecorators();
	}
}
