/*
 * Draws a line as a quad stretched from a start to an end point and turned each frame about the up
 * axis to face the camera, with its texture tiled by length and scrolled over unscaled time.
 */
using UnityEngine;

/// <summary>One-sided, faced towards the camera, with a static height texture.</summary>
public class HeightLineDrawer : MonoBehaviour
{
	/// <summary>
	/// Half of a 0.056-unit total line width.
	/// </summary>
	private const float lineHalfWidth = 28f / 1000f;

	private Mesh mesh;
	private Vector3[] verts;
	private MeshRenderer meshRenderer;
	private Material materialInstance;
	private float height;
	
	private void Awake()
	{
		mesh = Utility.BuildQuad(1f, 1f, true);
		verts = mesh.vertices;

		GetComponent<MeshFilter>().mesh = mesh;
		meshRenderer = GetComponent<MeshRenderer>();
		materialInstance = meshRenderer.material;
	}

	void Update()
	{
		materialInstance.mainTextureScale = new Vector2(height, 1f);
		materialInstance.mainTextureOffset = new Vector2(Time.unscaledTime / 6f, 0f);

		Vector3 newForward = -Camera.main.transform.forward;
		// Zeroing y limits the turn to the vertical axis; a camera looking straight down leaves a
		// zero vector here.
		newForward.y = 0f;

		// Disable renderer if looking straight down; looks really buggy otherwise
		if (newForward != Vector3.zero)
		{
			transform.forward = newForward;
			meshRenderer.enabled = true;
		}
		else
		{
			meshRenderer.enabled = false;
		}
	}

	public void setPoints(Vector3 start, Vector3 end)
	{
		transform.position = start;
		verts[0] = Vector3.right * lineHalfWidth;
		verts[1] = -Vector3.right * lineHalfWidth;
		verts[2] = end - start + Vector3.right * lineHalfWidth;
		verts[3] = end - start - Vector3.right * lineHalfWidth;

		// Becomes the texture's U scale in Update, so a 3-unit line repeats the texture three
		// times.
		height = (start - end).magnitude;

		mesh.vertices = verts;
		mesh.RecalculateBounds();
	}
}
