/*
 * Wraps a serialized sound object together with the handle of its most recent playback. This lets
 * later calls stop, seek, pitch or adjust that same playing instance. Each play call replaces the
 * stored handle, and stop clears it.
 */
using System;
using Caldavo;
using UnityEngine;

[Serializable]
public class CaldavoEvent
{
	public MObject mObject;

	private MHandle handle;

	public bool isUnset()
	{
		return this.mObject == null;
	}

	public bool isUnderground(Transform transform)
	{
		// True only when the park is not in underground mode and the transform lies below the
		// terrain height at its own position.
		return !GameController.Instance.park.isInUndergroundMode() && transform.position.y < GameController.Instance.park.getHeightAt(transform.position);
	}

	public MHandle playFlat(Transform transform, bool playEvenIfUnderground = true)
	{
		// With no sound object assigned, nothing plays and null is returned, the same state
		// isUnset reports.
		if (this.mObject == null)
		{
			return null;
		}

		if (!playEvenIfUnderground && this.isUnderground(transform))
		{
			return null;
		}

		this.handle = this.mObject.PlayFlat(transform, 1f, -1f);

		return this.handle;
	}

	public MHandle play2D(float parameter = -1f)
	{
		if (this.mObject == null)
		{
			return null;
		}

		this.handle = this.mObject.Play2D(0f, parameter, 1f, 0f);

		return this.handle;
	}
	public void stop(float fadeTime  = -1f)
	{
		this.handle.Stop(fadeTime);
		this.handle = null;
	}

	public void setPitch(float pitch)
	{
		this.handle.SetPitch(pitch);
	}

	public void setParameter(float value)
	{
		this.handle.SetInputParameter(value);
	}

	public void setVolume(float value)
	{
		this.handle.SetVolume(value);
	}

	public void seekTo(float seekTime)
	{
		this.handle.SetDisableGlobalSync(true);
		this.handle.SeekTo(seekTime);
	}

	public bool isPlaying()
	{
		// False before any play and after stop, because stop sets the handle to null.
		return this.handle != null && this.handle.HasInstance;
	}
}
