/*
 * Base for optional animations that ScenarioMarker awaits before scaling in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ScenarioMarkerUnlockAnimation : MonoBehaviour {
	public abstract IEnumerator beforeMarkerAppear();
}
