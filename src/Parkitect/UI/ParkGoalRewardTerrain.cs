/*
 * Terrain reward entry. On goToTerrain it pans the camera to the terrain and shows a coloured
 * visualization that blinks out over three seconds and is then destroyed. Clicking again while the
 * visualization exists stops the running fade, resets its alpha and starts the fade over.
 */
using System.Collections;
using UnityEngine;

namespace Parkitect.UI
{
	public class ParkGoalRewardTerrain : ParkGoalRewardText
	{
		private TerrainGoalReward reward;

		[SerializeField]
		private TerrainCollectionVisualization visualizationGO;
		private TerrainCollectionVisualization visualization;

		private Coroutine coroutine;

		public override void setObject(IScenarioGoalReward listObject)
		{
			base.setObject(listObject);
			this.reward = listObject as TerrainGoalReward;
		}

		/// <summary>
		/// Also removes a visualization that is still fading when the entry is destroyed.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (visualization != null)
			{
				Destroy(visualization.gameObject);
			}
		}

		private IEnumerator fadeVisualization()
		{
			float startA = visualization.color.a;
			var color = visualization.color;
			
			float t = 0;
			while (t < 1)
			{
				// t runs from 0 to 1 over three seconds of unscaled time, so the blink is
				// unaffected by the game's time scale.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 3f);

				// Alpha follows six sine cycles that start and end at zero. For example, t=0 gives
				// 0, t=1/12 gives startA, and t=1 gives 0 again.
				color.a = (Mathf.Sin(t * 2f * Mathf.PI * 6f - Mathf.PI / 2.0f) + 1f) / 2f * startA;
				visualization.color = color;
				yield return null;
			}
			Destroy(visualization.gameObject);
			visualization = null;
		}
		
		public void goToTerrain()
		{
			if (visualization != null)
			{
				StopCoroutine(coroutine);
				var color = visualization.color;
				// The restarted fade reads this 0.2 as its startA, so repeated clicks blink at
				// that lower peak.
				color.a = 0.2f;
				visualization.color = color;
			}
			else
			{
				visualization = Instantiate(visualizationGO);
				visualization.setCollection(reward.terrain, reward.color);
			}
			
			GameController.Instance.cameraController.panTo(reward.terrain.center, false);
			

			coroutine = StartCoroutine(fadeVisualization());
			
		}
	}
}
