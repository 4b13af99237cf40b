/*
 * Builds a constellation from serialized data, in edit mode as well as play mode. generate deletes
 * every child, then creates one star sprite per Star and one two-point line per Connection. A
 * star's 2D position maps onto the local XZ plane.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class StarConstellation : MonoBehaviour
{
	[Serializable]
	public struct Star
	{
		public Vector2 position;
		public float scale;
		public int alpha;

		public Vector3 getWorldPosition()
		{
			return new Vector3(position.x, 0, position.y);
		}
	}

	[Serializable]
	public struct Connection
	{
		public int from;
		public int to;
	}

	public GameObject lineRendererGO;
	public GameObject starGO;

	[SerializeField]
	public Star[] stars;
	[SerializeField]
	public Connection[] connections;

	void Start()
    {
        
    }

    void Update()
    {
        
    }

	public void generate()
	{
		// Destroy is not allowed outside play mode, so the editor path uses DestroyImmediate;
		// iterating backwards keeps child indices valid as children go.
		for (int i = transform.childCount - 1; i >= 0; i--)
			if (Application.isPlaying)
				Destroy(transform.GetChild(i).gameObject);
			else
				DestroyImmediate(transform.GetChild(i).gameObject);

		foreach (Star starData in stars)
		{
			GameObject starStuff = Instantiate(starGO, transform);
			starStuff.transform.localPosition = starData.getWorldPosition();
			starStuff.transform.localScale = Vector3.one * starData.scale;
			SpriteRenderer spriteRenderer = starStuff.GetComponent<SpriteRenderer>();
			// Alpha is a 0 to 255 value raised to at least 1, so no star is fully transparent. For
			// example, 128 gives about 0.5.
			spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, (float)Mathf.Max(1, starData.alpha) / 255F);
		}

		foreach (Connection connection in connections)
		{
			// from and to index into stars; an index outside the array throws.
			Star from = stars[connection.from];
			Star to = stars[connection.to];

			LineRenderer lineRendererComponent = Instantiate(lineRendererGO, transform).GetComponent<LineRenderer>();
			lineRendererComponent.positionCount = 2;
			lineRendererComponent.SetPositions(new Vector3[]
			{
				from.getWorldPosition(),
				to.getWorldPosition()
			});
		}
	}
}
