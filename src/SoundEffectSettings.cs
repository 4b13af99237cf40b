/*
 * Serializable holder for a single audio clip, editable inline in the inspector.
 */
using System;
using UnityEngine;

[Serializable]
public class SoundEffectSettings
{
	public AudioClip audioClip;
}
