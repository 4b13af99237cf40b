/*
 * Registers close with the escape hierarchy; closing unregisters, destroys the screen and raises
 * the browser-closed event.
 */
using UnityEngine;

public class ModIOBrowserScreen : MonoBehaviour
{
	private void Start()
	{
		EscapeHierarchy.Instance.push(onCloseClicked);
	}

	public void onCloseClicked()
	{
		EscapeHierarchy.Instance.remove(onCloseClicked);
		Object.Destroy(base.gameObject);
		ContentProviderManager.Instance.RaiseOnModIOBrowserClosed();
	}
}
