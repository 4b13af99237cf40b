/*
 * Shows the text in the shared tooltip, passing true and 4, then applies the tooltip's error
 * style.
 */
using Parkitect.UI;
using UnityEngine;

public abstract class ErrorMessageController
{
    public static void showErrorMessage(string errorMessage)
    {
        UITooltipController.Instance.showTooltip(errorMessage, true, 4f);
        UITooltipController.Instance.setStyle(UITooltipController.styleError);
    }
}
