/*
 * Inspector window for an EffectBox. It hosts a timeline editor and a settings tab panel, both
 * pointed at the box during window setup. A titlebar rename button opens a rename window whose
 * confirmation sets the box's customized name, and the box's name-changed event keeps the title in
 * step. On tab switches it shows the additional-content child that matches the target tab.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public class EffectEditorWindow : ObjectInfoWindow<EffectBox>
{
	public Transform additionalContentGroup;

	private EffectTimelineEditor effectTimelineEditor;

	private EffectSettingsTabPanel effectSettingsTabPanel;

	private UITabGroup __uiTabGroup;

	/// <summary>
	/// Looks up the UITabGroup on first use and caches it.
	/// </summary>
	private UITabGroup uiTabGroup
	{
		get
		{
			if (__uiTabGroup == null)
			{
				__uiTabGroup = GetComponent<UITabGroup>();
			}
			return __uiTabGroup;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// includeInactive finds the editors even when their tabs start hidden.
		effectTimelineEditor = GetComponentInChildren<EffectTimelineEditor>(includeInactive: true);
		effectSettingsTabPanel = GetComponentInChildren<EffectSettingsTabPanel>(includeInactive: true);
	}

	protected override void onSetupWindow()
	{
		base.onSetupWindow();
		effectTimelineEditor.setEffectBox(getObject());
		effectSettingsTabPanel.setEffectBox(getObject());
		Button button = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.titlebarRenameButtonGO);
		button.onClick.AddListener(rename);
		windowFrame.addTitlebarButtonLeft(button.gameObject);
		getObject().OnCustomizedNameChanged += updateWindowTitle;
		updateWindowTitle();
	}

	protected override System.Collections.Generic.List<Renderer> getRenderersToHighlight()
	{
		return getObject().getRenderersToHighlight();
	}

	private void rename()
	{
		RenameWindow renameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<RenameWindow>(ScriptableSingleton<UIAssetManager>.Instance.renameWindowGO);
		renameWindow.setName(getObject().getCustomizedName());
		renameWindow.OnConfirmed += onNameChanged;
	}

	private void updateWindowTitle()
	{
		windowFrame.setTitle(getObject().getCustomizedName());
	}

	public void onNameChanged(string name)
	{
		getObject().setCustomizedName(name);
	}

	public void onTabChangeBeforeWindowResize()
	{
		int changingToTabIndex = uiTabGroup.getChangingToTabIndex();
		// Children of additionalContentGroup are indexed like tabs. A tab with no matching child
		// hides the whole group: with two children, switching to tab 2 hides it.
		if (additionalContentGroup.childCount <= changingToTabIndex)
		{
			additionalContentGroup.gameObject.SetActive(value: false);
			return;
		}
		for (int i = 0; i < additionalContentGroup.transform.childCount; i++)
		{
			additionalContentGroup.transform.GetChild(i).gameObject.SetActive(i == changingToTabIndex);
		}
		additionalContentGroup.gameObject.SetActive(value: true);
	}
}
