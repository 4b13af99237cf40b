/*
 * Shows an effect box's statistics as one formatted text block. setEffectBox subscribes to the
 * box's stats change events, and OnDestroy unsubscribes. The subscribed handlers ignore their
 * argument and rebuild the whole text from effectBox.stats, so each event refreshes every line.
 */
using System.Text;
using I2.Loc;
using TMPro;
using UnityEngine;

public class EffectBoxStatsPanel : MonoBehaviour
{
	private EffectBox effectBox;

	[SerializeField]
	private TextMeshProUGUI statsText;

	/// <summary>
	/// Detaches from the previous box before attaching, so the panel listens to only one box; the
	/// new box must be non-null.
	/// </summary>
	public void setEffectBox(EffectBox effectBox)
	{
		if (this.effectBox != null)
		{
			unregisterEvents();
		}
		this.effectBox = effectBox;
		effectBox.stats.onDurationChanged += onDurationChanged;
		effectBox.stats.onExecutionCountChanged += onExecutionCountChanged;
		effectBox.stats.onUnassignedEntryCountChanged += onUnassignedEntryCountChanged;
		effectBox.stats.onEntryCountChanged += onEntryCountChanged;
		effectBox.stats.onExecutedEntryCountChanged += onEffectEntryCountChanged;
		updateStats();
	}

	private void OnDestroy()
	{
		if (effectBox != null)
		{
			unregisterEvents();
		}
	}

	/// <summary>
	/// Must match the subscriptions in setEffectBox exactly, including onExecutedEntryCountChanged
	/// routed to onEffectEntryCountChanged.
	/// </summary>
	private void unregisterEvents()
	{
		effectBox.stats.onDurationChanged -= onDurationChanged;
		effectBox.stats.onExecutionCountChanged -= onExecutionCountChanged;
		effectBox.stats.onUnassignedEntryCountChanged -= onUnassignedEntryCountChanged;
		effectBox.stats.onEntryCountChanged -= onEntryCountChanged;
		effectBox.stats.onExecutedEntryCountChanged -= onEffectEntryCountChanged;
	}

	private void onDurationChanged(float duration)
	{
		updateStats();
	}

	private void onExecutionCountChanged(int count)
	{
		updateStats();
	}

	private void onTriggerCountChanged(int count)
	{
		updateStats();
	}

	private void onEntryCountChanged(int count)
	{
		updateStats();
	}

	private void onUnassignedEntryCountChanged(int count)
	{
		updateStats();
	}

	private void onEffectEntryCountChanged(int count)
	{
		updateStats();
	}

	private void updateStats()
	{
		StringBuilder stringBuilder = new StringBuilder();
		// Duration is rounded up to a whole number before formatting, e.g. 61.2 becomes 62.
		stringBuilder.AppendLine(I18N.GetParticularString("EffectsController", "<b>Duration:</b> {0}", TextUtility.formatTimeMinutes(Mathf.CeilToInt(effectBox.stats.duration))));
		stringBuilder.AppendLine(I18N.GetParticularString("EffectsController", "<b>Effects:</b> {0}", TextUtility.formatNumber(effectBox.stats.entryCount)));
		stringBuilder.AppendLine(I18N.GetParticularString("EffectsController", "<b>Unassigned effects:</b> {0}", TextUtility.formatNumber(effectBox.stats.unassignedEntryCount)));
		stringBuilder.AppendLine(I18N.GetParticularString("EffectsController", "<b>Execution count:</b> {0}", TextUtility.formatNumber(effectBox.stats.executionCount)));
		stringBuilder.AppendLine(I18N.GetParticularString("EffectsController", "<b>Executed effects:</b> {0}", TextUtility.formatNumber(effectBox.stats.executedEffectsCount)));
		statsText.text = stringBuilder.ToString();
	}
}
