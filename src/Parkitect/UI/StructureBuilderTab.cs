/*
 * Fills the builder tab with one item per structure from the AssetManager, in the order it returns
 * them.
 */
namespace Parkitect.UI
{
    public class StructureBuilderTab : BuilderTab
    {
        protected override void addItems()
        {
            foreach (Structure structure in ScriptableSingleton<AssetManager>.Instance.getStructureObjects())
            {
                this.addItem(structure);
            }
        }
    }
}
