/*
 * Tooltip text for utility building entries in the builder. The name comes first in bold. For a
 * UtilityBuilding, its translated description follows when present, then its monthly maintenance
 * cost formatted as money. Other items get only the bold name.
 */
namespace Parkitect.UI
{
    public class UtilityBuildingBuilderEntry : UIItemEntry
    {
        protected override string getTooltip(SerializedMonoBehaviour item)
        {
            string tooltip = "<b>" + item.getName() + "</b>";

            if (item is UtilityBuilding)
            {
                UtilityBuilding utilityBuilding = item as UtilityBuilding;
                if (!string.IsNullOrEmpty(utilityBuilding.description))
                {
                    tooltip += "\n\n" + I18N.GetString(utilityBuilding.description);
                }

                tooltip += "\n\n" + I18N.GetString("<b>Maintenance cost per month:</b> {0}", TextUtility.formatMoney(utilityBuilding.getMaintenanceCost()));
            }

            return tooltip;
        }
    }
}
