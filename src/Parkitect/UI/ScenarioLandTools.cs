/*
 * Lets the scenario editor paint land ownership over rectangles of terrain. OnEnable makes a
 * tinted copy of the highlight material, spawns a terrain selection tool and an area highlight,
 * and draws all patches currently for sale. The four toggle handlers pick which ownership state a
 * selection applies. onTerrainSelected writes that state to each patch and keeps both the local
 * for-sale highlight and the park's shared support-rights highlight in step. OnDisable destroys
 * the spawned tool and highlight, so each enable starts with fresh ones.
 */
using System;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ScenarioLandTools : MonoBehaviour
	{
		[SerializeField]
		private TerrainSelectionTool selectionToolGO;

		[SerializeField]
		private Material highlightMaterial;

		[SerializeField]
		private Toggle noneToggle;

		[SerializeField]
		private Toggle forSaleToggle;

		[SerializeField]
		private Toggle ownedToggle;

		private Material highlightMaterialInstance;

		private TerrainAreaHighlight availableLandHighlight;

		private OwnershipState applyOwnerShipState = OwnershipState.OWNED;

		private TerrainSelectionTool selectionTool;

		private void OnEnable()
		{
			this.ownedToggle.isOn = true;
			this.highlightMaterialInstance = UnityEngine.Object.Instantiate<Material>(this.highlightMaterial);
			// A semi-transparent blue tint on a private copy, so the shared highlight material
			// asset is left unchanged.
			this.highlightMaterialInstance.color = new Color(0.2f, 0.2f, 1f, 0.5f);
			this.selectionTool = UnityEngine.Object.Instantiate<TerrainSelectionTool>(this.selectionToolGO);
			this.selectionTool.OnSelected += new TerrainSelectionTool.OnSelectedHandler(this.onTerrainSelected);
			this.selectionTool.interactable = true;
			this.availableLandHighlight = UnityEngine.Object.Instantiate<TerrainAreaHighlight>(ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightGO);
			this.availableLandHighlight.setMaterial(this.highlightMaterialInstance);
			this.drawAvailableLand();
		}

		private void OnDisable()
		{
			if (GameController.Instance.isQuittingGame)
			{
				return;
			}
			UnityEngine.Object.Destroy(this.availableLandHighlight.gameObject);
			UnityEngine.Object.Destroy(this.selectionTool.gameObject);
		}

		private void onTerrainSelected(int mouseButton, int fromX, int toX, int fromZ, int toZ)
		{
			// Button 0 applies the chosen state, and any other button clears patches back to NONE.
			OwnershipState ownershipState = (mouseButton != 0) ? OwnershipState.NONE : this.applyOwnerShipState;
			// Both bounds are inclusive, so fromX 2 to toX 4 covers three columns.
			for (int i = fromX; i <= toX; i++)
			{
				for (int j = fromZ; j <= toZ; j++)
				{
					LandPatch terrain = GameController.Instance.park.getTerrain(i, j);
					// Patches already in the target state, or refused by canChangeOwnershipPatch,
					// are left alone and their highlights untouched.
					if (terrain != null && terrain.Ownership != ownershipState)
					{
						if (GameController.Instance.park.canChangeOwnershipPatch(terrain))
						{
							terrain.Ownership = ownershipState;
							if (ownershipState == OwnershipState.FOR_SALE)
							{
								this.availableLandHighlight.addLandPatch(terrain);
							}
							else
							{
								this.availableLandHighlight.removeLandPatch(terrain);
							}
							if (ownershipState == OwnershipState.SUPPORT_RIGHTS)
							{
								GameController.Instance.park.supportRightsLandHighlight.addLandPatch(terrain);
							}
							else
							{
								GameController.Instance.park.supportRightsLandHighlight.removeLandPatch(terrain);
							}
						}
					}
				}
			}
			// Rendered once after the loop rather than per patch.
			this.availableLandHighlight.render();
			GameController.Instance.park.supportRightsLandHighlight.render();
		}

		private void drawAvailableLand()
		{
			// Rebuilds from empty over the whole xSize by zSize grid.
			this.availableLandHighlight.clear();
			for (int i = 0; i < GameController.Instance.park.xSize; i++)
			{
				for (int j = 0; j < GameController.Instance.park.zSize; j++)
				{
					LandPatch terrain = GameController.Instance.park.getTerrain(i, j);
					if (terrain.Ownership == OwnershipState.FOR_SALE)
					{
						this.availableLandHighlight.addLandPatch(terrain);
					}
				}
			}
			this.availableLandHighlight.render();
		}

		public void onOwnershipNone(bool on)
		{
			// Off events are ignored, so only the toggle being switched on sets the state.
			if (!on)
			{
				return;
			}
			this.applyOwnerShipState = OwnershipState.NONE;
		}

		public void onOwnershipForSale(bool on)
		{
			if (!on)
			{
				return;
			}
			this.applyOwnerShipState = OwnershipState.FOR_SALE;
		}

		public void onOwnershipOwned(bool on)
		{
			if (!on)
			{
				return;
			}
			this.applyOwnerShipState = OwnershipState.OWNED;
		}

		public void onOwnershipSupport(bool on)
		{
			if (!on)
			{
				return;
			}
			this.applyOwnerShipState = OwnershipState.SUPPORT_RIGHTS;
		}
	}
}
