/*
 * Re-enables the BuilderBase on the same GameObject each time this GameObject becomes enabled.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class TabbedBuilderHelper : MonoBehaviour
	{
		private void Awake()
		{
			this.builder = base.GetComponent<BuilderBase>();
		}

		private void OnEnable()
		{
			this.builder.enabled = true;
		}

		private BuilderBase builder;
	}
}
