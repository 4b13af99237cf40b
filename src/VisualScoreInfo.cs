/*
 * Holds a score with an optional type and maxCount; the one-argument constructor leaves type null
 * and maxCount zero.
 */
using System;
using UnityEngine;

public struct VisualScoreInfo
{
	public string type;
	public float maxCount;
	public float score;

	public VisualScoreInfo(float score, String type, float maxCount)
	{
		this.score = score;
		this.type = type;
		this.maxCount = maxCount;
	}
	public VisualScoreInfo(float score) : this(score, null, 0f)
	{
	}
}
