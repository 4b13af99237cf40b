/*
 * On right mouse release, casts a ray from the cursor against removableMask. A hit block that
 * refuses destruction is left alone, a serialized behaviour is killed, and any other hit object is
 * destroyed.
 */
using UnityEngine;

public abstract class BuildDebugWindow : DebugWindow
{
	private int removableMask;

	protected override void Awake()
	{
		base.Awake();
		removableMask = 82432;
	}

	private void Update()
	{
		if (Input.GetMouseButtonUp(1))
		{
			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out var raycastHit, float.PositiveInfinity, removableMask))
			{
				var hitObject = raycastHit.collider.gameObject;

				var block = hitObject.GetComponent<Block>();
				if (block != null && !block.canBeDestroyed())
				{
					return;
				}

				var serializedBehaviour = hitObject.GetComponent<SerializedMonoBehaviour>();
				if (serializedBehaviour != null)
				{
					serializedBehaviour.Kill();
					return;
				}

				Destroy(hitObject);
			}
		}
	}
}
