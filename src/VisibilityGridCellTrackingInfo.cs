/*
 * Holds a per-sub-cell score and listener count, plus an event that OnScoreChanged raises when it
 * has subscribers.
 */
using UnityEngine;

public class VisibilityGridCellTrackingInfo
{
	public float score;

	public int listeners;

	public event VisibilityGrid.ScoreChangedHandler scoreChanged;

	public void OnScoreChanged(VisibilityGridCell cell)
    {
		scoreChanged?.Invoke(cell);
	}
}
