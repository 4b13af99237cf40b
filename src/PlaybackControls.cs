/*
 * Test component that plays a clip through a pooled audio instance while Playing is set and pauses
 * it when Playing is cleared. Each frame it copies the playback position into Position and applies
 * a positive Seek once, then resets it to zero. OnGUI adds buttons that play a ride scream and set
 * its volume from a slider.
 */
using Caldavo;
using Caldavo.Extended;
using Caldavo.Unsafe;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlaybackControls : MonoBehaviour
{
	public AudioClip Clip;

	private float _length;

	public bool Playing;

	[Range(0f, 30f)]
	public float Position;

	[Range(0f, 30f)]
	public float Seek;

	private float volume = 1f;

	private MHandle _handle;

	private MVoice _voice;

	private MHandle scream;

	private void Start()
	{
		if (Clip != null)
		{
			_length = Clip.length;
		}
	}

	private void Update()
	{
		if (Playing)
		{
			// If no pooled instance or voice is available, the start is retried on the next frame.
			if (_handle == null)
			{
				MInstance instance = MManager.Pool.GetInstance();
				if (instance == null)
				{
					return;
				}
				_voice = Clip.Trigger();
				if (_voice == null)
				{
					return;
				}
				instance.Trigger(new List<MVoice> { _voice });
				_handle = new MHandle(instance);
				_handle.Play();
			}
			else
			{
				_handle.Play();
				if (!(_voice == null))
				{
					Position = _voice.PlaybackPosition;
					if (Seek > 0f)
					{
						_voice.PlaybackPosition = Seek;
						Seek = 0f;
					}
				}
			}
		}
		else if (_handle != null)
		{
			_handle.Pause();
		}
	}

	private void OnGUI()
	{
		if (GUILayout.Button("Scream"))
		{
			scream = ScriptableSingleton<SoundAssetManager>.Instance.personRideScreamGroup.mObject.Play2D();
		}
		volume = GUILayout.HorizontalSlider(volume, 0f, 1f);
		if (GUILayout.Button("SetVolume"))
		{
			scream.SetVolume(volume);
		}
	}
}
