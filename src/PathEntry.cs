/*
 * Holds one path for a list row. Focusing pans the camera to the path, and deleting only raises
 * onRemovePath for subscribers to act on.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class PathEntry : MonoBehaviour
{
	public delegate void OnRemovePathHandler(Path path);
	public event OnRemovePathHandler onRemovePath;
		
	public Path path { get; private set; }

	public void Initialize(Path path)
	{
		this.path = path;
	}

	public void onFocusPathSegment()
	{
		GameController.Instance.cameraController.panTo(path.transform.position);
	}

	public void onDeletePath()
	{
		onRemovePath?.Invoke(path);
	}
}
