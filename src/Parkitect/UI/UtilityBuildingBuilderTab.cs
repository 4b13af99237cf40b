/*
 * Builder tab that lists every utility building from the asset manager; the trash dump and
 * deliveries pad are added only in the scenario editor. Awake sets the tab to minimize while a
 * builder is active.
 */
namespace Parkitect.UI
{
    public class UtilityBuildingBuilderTab : BuilderTab
    {
        protected override void Awake()
        {
            base.Awake();

            minimizeWithActiveBuilder = true;
        }

        protected override void addItems()
        {
            foreach (UtilityBuilding utilityBuilding in ScriptableSingleton<AssetManager>.Instance.getUtilityBuildingObjects())
            {
                addItem(utilityBuilding);
            }

            if (GameController.Instance.isInScenarioEditor)
            {
                addItem(ScriptableSingleton<AssetManager>.Instance.trashDumpGO);
                addItem(ScriptableSingleton<AssetManager>.Instance.deliveriesPadGo);
            }
        }
    }
}
