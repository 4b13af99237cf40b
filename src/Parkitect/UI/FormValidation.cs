/*
 * Shows a validation error by creating a message object from a prefab and attaching it to the
 * given form's rect.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class FormValidation : MonoBehaviour
	{
		public static void showError(RectTransform rectTransform, string errorMessage, bool autoHide = true)
		{
			FormValidationMessage m = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.formValidationErrorMessageGO);
			m.setMessage(rectTransform, errorMessage, autoHide);
		}
	}
}
