/*
 * Fills the builder tab with saved blueprints, leaves out ride blueprints whose rides are all
 * unavailable, and on every view update marks each row usable or not with a reason. Clicking a
 * usable row spawns a blueprint builder; building or cancelling destroys it. Changing the
 * skip-deco toggle refreshes the list and, if a builder is active, respawns it so it takes the new
 * setting. Blueprint changes from the manager trigger a full refresh while the panel is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class BlueprintBuildingPanel : BuilderTab
	{
		public Toggle skipDecoToggle;

		private BlueprintBuilderEntry selectedBlueprintBuilderEntry;

		protected override void Awake()
		{
			base.Awake();

			minimizeWithActiveBuilder = true;

			builderListPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.blueprintBuilderEntryGO);
			builderListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsBlueprintFile);
			builderListPanel.setCategoryTagsExtractor(categoryTagsExtractor);
			// setVisibility runs for each row whenever the list view updates, so rows are
			// re-evaluated after research or toggle changes.
			builderListPanel.setUpdateViewAction(setVisibility);
			builderListPanel.setSortMethod(sortBlueprints);
		}

		/// <summary>
		/// Non-blueprint items sort after blueprints: a null x returns 1 and a null y returns -1;
		/// two blueprints compare by name.
		/// </summary>
		private int sortBlueprints(object x, object y)
		{
			var blueprintX = x as BlueprintFile;
			if (blueprintX == null)
			{
				return 1;
			}

			var blueprintY = y as BlueprintFile;
			if (blueprintY == null)
			{
				return -1;
			}

			return blueprintX.getName().CompareTo(blueprintY.getName());
		}

		private void onValueChanged(bool newValue)
		{
			builderListPanel.refresh();
			// Only respawns when a builder is already open, so toggling deco alone never starts
			// building.
			if (selectedBlueprintBuilderEntry != null && builder != null)
			{
				instantiateBuilder(selectedBlueprintBuilderEntry);
			}
		}

		protected override List<string> getCollapsedCategoriesList()
		{
			return Settings.Instance.collapsedBlueprintsCategories;
		}

		private void setVisibility(IUIListPanelEntry listEntry)
		{
			var blueprintEntry = listEntry as BlueprintBuilderEntry;
			if (blueprintEntry != null)
			{
				// Rows are reused across view updates, so old click handlers are cleared before
				// one is added.
				blueprintEntry.button.onClick.RemoveAllListeners();
				blueprintEntry.button.onClick.AddListener(delegate()
				{
					instantiateBuilder(blueprintEntry);
					ScriptableSingleton<SoundAssetManager>.Instance.uiSelect.play2D();
				});

				var blueprintHeader = blueprintEntry.getObject().blueprintHeader;
				
				blueprintEntry.updateApproximateCost(!skipDecoToggle.isOn);

				// With skip-deco on, a blueprint made only of scenery would build nothing, so it
				// is disabled at once.
				if (blueprintHeader.getDecoTypes().Count == blueprintHeader.getAllTypes().Count && skipDecoToggle.isOn)
				{
					blueprintEntry.setActive(false, I18N.GetString("Contains only scenery."));
					return;
				}

				var enabled = true;
				var isResearched = false;
				var pieceMissing = false;
				var researchableNames = new List<string>();
				var missingDLCNames = new List<string>();
				// In the scenario editor research is ignored and nothing is checked per piece.
				if (GameController.Instance.isInScenarioEditor)
				{
					isResearched = true;
				}
				else
				{
					foreach (var type in blueprintHeader.getAllTypes())
					{
						var buildableObject = ScriptableSingleton<AssetManager>.Instance.getPrefab<BuildableObject>(type);
						if (buildableObject == null)
						{
							pieceMissing = true;
						}
						else if (!buildableObject.isAvailable() && buildableObject is IResearchable)
						{
							var researchReferenceName = (buildableObject as IResearchable).getResearchReferenceName();
							// Pieces whose research reference is "uncategorized" count as usable
							// even when not available.
							if ("uncategorized".Equals(researchReferenceName))
							{
								isResearched = true;
							}
							else
							{
								researchableNames.Add((buildableObject as IResearchable).getResearchName());
								if (buildableObject is Attraction)
								{
									// An unresearched attraction disables the row outright; other
									// unresearched pieces only add to the reason text.
									enabled = false;
								}
							}

						}
						else
						{
							isResearched = true;
						}
					}

					// Each piece from a DLC that is not installed adds that DLC's name to the
					// reason.
					foreach (var key in blueprintHeader.getContainedDLC())
					{
						var dlc = ScriptableSingleton<AssetManager>.Instance.getDLC(key.dlcID);
						if (!dlc.isInstalled)
						{
							pieceMissing = false;
							missingDLCNames.Add(dlc.dlcName);
						}
					}
				}

				// isResearched turns true once any piece is usable, so a blueprint is blocked only
				// when no piece is; for example, three unresearched fences and one available bench
				// stay enabled but list the fences.
				if (blueprintHeader.getAllTypes().Count > 0 && !isResearched)
				{
					enabled = false;
				}

				string disableReason = null;
				// Reasons are chosen in order: missing DLC first, then unknown objects, then
				// unresearched names.
				if (missingDLCNames.Count > 0)
				{
					disableReason = "<color=\"red\">" +
					                I18N.GetString("Contains unavailable DLC:\n{0}", string.Join("\n", missingDLCNames)) +
					                "</color>";
				}
				else if (researchableNames.Count > 0 || pieceMissing)
				{
					var pieceMissingReason = string.Empty;
					if (pieceMissing)
					{
						pieceMissingReason = I18N.GetString("Unknown objects");
					}
					else if (researchableNames.Count > 0)
					{
						// Distinct keeps a research name that appears for several pieces from
						// being listed twice.
						pieceMissingReason = string.Join("\n", researchableNames.Distinct());
					}

					if (pieceMissingReason != null)
					{
						disableReason = "<color=\"red\">" +
						                I18N.GetString("Contains unresearched objects:\n{0}", pieceMissingReason) + "</color>";
					}
				}


				blueprintEntry.setActive(enabled, disableReason);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// Subscriptions are paired with OnDisable so a hidden panel neither refreshes nor
			// listens to the toggle.
			BlueprintManager.Instance.OnBlueprintChanged += onBlueprintChanged;
			skipDecoToggle.onValueChanged.AddListener(onValueChanged);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			BlueprintManager.Instance.OnBlueprintChanged -= onBlueprintChanged;
			skipDecoToggle.onValueChanged.RemoveListener(onValueChanged);
		}

		private void onBlueprintChanged(BlueprintFile BlueprintFile, bool deleted)
		{
			refresh();
		}

		protected override void addItems()
		{
			var blueprintTypeNames = new List<string>();
			foreach (var blueprintFile in BlueprintManager.Instance.getAllBlueprints())
			{
				//filter rides that are not available
				if (!GameController.Instance.isInScenarioEditor && blueprintFile.blueprintHeader.containsRides())
				{
					// A ride blueprint is kept if at least one of its tracked or flat ride types
					// has a prefab that is available; otherwise it is skipped.
					var foundAvailableRide = false;
					blueprintTypeNames.Clear();
					blueprintTypeNames.AddRange(blueprintFile.blueprintHeader.getTrackedRideTypes());
					blueprintTypeNames.AddRange(blueprintFile.blueprintHeader.getFlatRideTypes());
					foreach (var blueprintType in blueprintTypeNames)
					{
						var buildableObject =
							ScriptableSingleton<AssetManager>.Instance.getPrefab<BuildableObject>(blueprintType);
						if (buildableObject != null && buildableObject.isAvailable())
						{
							foundAvailableRide = true;
							break;
						}
					}

					if (!foundAvailableRide)
					{
						continue;
					}
				}

				builderListPanel.addEntry(blueprintFile);
			}
		}

		private void instantiateBuilder(BlueprintBuilderEntry blueprintEntry)
		{
			// Any builder already running is stopped first, so only one exists at a time.
			stopBuilder();

			selectedBlueprintBuilderEntry = blueprintEntry;

			var builder = Instantiate(ScriptableSingleton<AssetManager>.Instance.blueprintBuilderGO);

			builder.skipDeco = skipDecoToggle.isOn;
			builder.blueprintBuilderEntry = blueprintEntry;
			builder.filePath = blueprintEntry.getObject().path;
			// Both outcomes destroy the builder and clear the selection, so a later toggle change
			// does not respawn it.
			builder.OnBuildTriggered += delegate()
			{
				EventManager.Instance.RaiseOnBlueprintBuilt(blueprintEntry.getObject());
				Destroy(builder.gameObject);
				selectedBlueprintBuilderEntry = null;
			};
			builder.OnCancelled += delegate()
			{
				Destroy(builder.gameObject);
				selectedBlueprintBuilderEntry = null;
			};
			this.builder = builder;

			EventManager.Instance.RaiseOnBlueprintBuildStarted(blueprintEntry.getObject());
		}

		private IEnumerable<string> categoryTagsExtractor(object obj)
		{
			return (obj as BlueprintFile).getCategoryTags();
		}

		public void setCategory(string category)
		{
			builderListPanel.setCurrentlySelectedCategoryPath(category);
		}
	}
}
