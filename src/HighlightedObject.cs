/*
 * Marks a GameObject for HighlighterCamera: it caches its child mesh filters on Awake and stays
 * registered with the camera from Start until it is destroyed.
 */
using UnityEngine;

public class HighlightedObject : MonoBehaviour {
	public Color color;
	public MeshFilter[] meshFilters;

	void Awake () {
		meshFilters = GetComponentsInChildren<MeshFilter>();
	}

	void Start() 
	{
		HighlighterCamera.Instance.addHighlightedObject(this);
	}

	void OnDestroy ()
	{
		if (HighlighterCamera.Instance != null) 
		{
			HighlighterCamera.Instance.removeHighlightedObject(this);
		}
	}
}
