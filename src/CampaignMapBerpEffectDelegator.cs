/*
 * Forwards clicks on this object to another object's berp effect.
 */
using UnityEngine;

public class CampaignMapBerpEffectDelegator : MonoBehaviour {

	public CampaignMapBerpEffect delegateTo;

	public void OnMouseDown () {
		delegateTo.OnMouseDown();
	}
}
