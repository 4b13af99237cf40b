/*
 * Places a vomit decal on the path block beneath it, registers it as trash on that path and
 * animates it in. Initialize runs first, and eventStart later starts the grow-and-fade coroutine.
 * Hiding shrinks the decal back to the flat shape it grew from.
 */
using System.Collections;
using LlockhamIndustries.Decals;
using UnityEngine;

public class Vomit : Trash
{
	public const float radius = 0.15f;

	Block block;

	public override void Initialize()
	{
		base.Initialize();

		block = gameController.park.blockData.getBlock(transform.position);
		// A missing or unsuitable block removes the object at once, before it is added to any
		// path.
		if (block == null || !isValidLandingBlock(block))
		{
			Kill();
			return;
		}

		((Path)block).addTrash(this);

		// Deserialized objects already carry their placed transform, so only new ones are snapped
		// and offset.
		if (!isDeserialized)
		{
			Vector3 pos = transform.position;
			pos.y = block.getTopSideY(transform.position);

			// Workaround whenever the vomit is added in a prefab.
			transform.forward = block.getNormal();

			if (block.isFlat())
			{
				// Shifts the decal along the block normal by 0.4 of its depth on flat blocks,
				// which is 0.4 for scale.z 1, and back by 0.375 otherwise.
				pos += transform.forward * transform.localScale.z / 2 * 0.8f;
			}
			else
			{
				pos -= transform.forward * transform.localScale.z / 2 * 0.75f;
			}

			transform.position = pos;
			cachedTransform.syncRead();
		}
	}

	public override void eventStart()
	{
		base.eventStart();
		StartCoroutine(Flow());
	}

	IEnumerator Flow()
	{
		Vector3 targetScale = transform.localScale;
		Vector3 startScale = Vector3.zero;
		startScale.z = targetScale.z;
		
		float rotSpeed = Random.Range(-10f, 10f);
		transform.localScale = startScale;

		float startTime = Time.time;

		// Prevent vomit from spawning at 0,0,0
		while (Time.time < startTime + 0.2f) 
        {
			yield return null;
        }
		
		ProjectionRenderer renderer = GetComponent<ProjectionRenderer>();
		Color color = Color.white;
		color.a = 0;

		float t = 0f;
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.deltaTime * 1.2f);
			color.a = Mathf.Lerp(color.a, 1f, t);
			renderer.SetColor(0, color);
			renderer.UpdateProperties();

			transform.localScale = Vector3.Lerp(startScale, targetScale, Mathfx.Sinerp(0, 1, t));
			transform.Rotate(0, 0, rotSpeed * Time.deltaTime);

			yield return null;
		}
	}

	protected override Vector3 getAnimateHideTargetScale()
	{
		Vector3 targetScale = Vector3.zero;
		targetScale.z = transform.localScale.z;
		return targetScale;
	}
}
