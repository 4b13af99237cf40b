/*
 * Base for editor panels: holds the timeline editor, an overridable setup hook, and a kill that
 * destroys the GameObject.
 */
using UnityEngine;

public abstract class AbstractEditorPanel : MonoBehaviour
{
	[System.NonSerialized]
	public EffectTimelineEditor effectTimelineEditor;

	public virtual void initialize()
	{
	}

	public virtual void kill()
	{
		Object.Destroy(base.gameObject);
	}
}
