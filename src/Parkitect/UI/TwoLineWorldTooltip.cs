/*
 * WorldTooltip variant that adds one more text field for a second line.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI    {
public class TwoLineWorldTooltip : WorldTooltip
{
	public TextMeshProUGUI secondaryTooltipText;
}

}
