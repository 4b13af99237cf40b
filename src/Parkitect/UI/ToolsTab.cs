/*
 * Switches between a spawn builder and three mouse tools for trash spawning, vandalism and
 * ride-broken toggling, tracking one of them at a time through activeMouseTool. Each click removes
 * the current tool first. Update ticks whichever of the three tools the game controller reports
 * active, and OnDisable clears the builder and the active tool.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	public class ToolsTab : UIBehaviour
	{
		public SpawnBuilder spawnBuilderGO;

		/// <summary>
		/// The three tools are created once and reused for every activation.
		/// </summary>
		private readonly SpawnTrashTool spawnTrashTool = new SpawnTrashTool();

		private readonly VandalismTool vandalismTool = new VandalismTool();

		private readonly RideBrokenToggleTool rideBrokenToggleTool = new RideBrokenToggleTool();

		private SpawnBuilder spawnBuilder;

		private IMouseTool activeMouseTool;

		public void onClickSpawnBuilder()
		{
			this.disableCurrentMouseTool();
			// When a builder already exists, the click removes the current mouse tool and drops
			// the reference instead of creating another, so the button toggles.
			if (this.spawnBuilder == null)
			{
				this.spawnBuilder = UnityEngine.Object.Instantiate<SpawnBuilder>(this.spawnBuilderGO);
				this.activeMouseTool = this.spawnBuilder;
				// Cancelling the builder clears the reference so the next click creates a new one.
				this.spawnBuilder.OnCancelled += delegate
				{
					this.spawnBuilder = null;
				};
			}
			else
			{
				this.spawnBuilder = null;
			}
		}

		public void onClickTrashSpawn()
		{
			// Read before disabling, because disabling clears the active tool, so a click on the
			// active tool just turns it off.
			bool wasActive = GameController.Instance.isActiveMouseTool(this.spawnTrashTool);
			this.disableCurrentMouseTool();
			if (!wasActive)
			{
				this.activeMouseTool = this.spawnTrashTool;
				GameController.Instance.enableMouseTool(this.spawnTrashTool);
			}
		}

		public void onClickVandalism()
		{
			bool wasActive = GameController.Instance.isActiveMouseTool(this.vandalismTool);
			this.disableCurrentMouseTool();
			if (!wasActive)
			{
				this.activeMouseTool = this.vandalismTool;
				GameController.Instance.enableMouseTool(this.vandalismTool);
			}
		}

		public void onClickRideBroken()
		{
			bool wasActive = GameController.Instance.isActiveMouseTool(this.rideBrokenToggleTool);
			this.disableCurrentMouseTool();
			if (!wasActive)
			{
				this.activeMouseTool = this.rideBrokenToggleTool;
				GameController.Instance.enableMouseTool(this.rideBrokenToggleTool);
			}
		}

		private void disableCurrentMouseTool()
		{
			if (this.activeMouseTool == null)
			{
				return;
			}
			GameController.Instance.removeMouseTool(this.activeMouseTool);
			this.activeMouseTool = null;
		}

		private void Update()
		{
			if (GameController.Instance.isActiveMouseTool(this.spawnTrashTool))
			{
				this.spawnTrashTool.tick();
			}
			if (GameController.Instance.isActiveMouseTool(this.vandalismTool))
			{
				this.vandalismTool.tick();
			}
			if (GameController.Instance.isActiveMouseTool(this.rideBrokenToggleTool))
			{
				this.rideBrokenToggleTool.tick();
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (this.spawnBuilder != null)
			{
				UnityEngine.Object.Destroy(this.spawnBuilder);
				this.spawnBuilder = null;
			}
			if (this.activeMouseTool != null)
			{
				GameController.Instance.removeMouseTool(this.activeMouseTool);
				this.activeMouseTool = null;
			}
		}
	}
}
