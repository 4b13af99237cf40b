/*
 * Lets an effect report whether it can seek to a time in an entry, and execute from there,
 * returning an execution handle.
 */
using System;
using Ionic.Zlib;
using Parkitect.Mods.AssetPacks;
using Parkitect.UI;
using UnityEngine;
using Object = UnityEngine.Object;

public interface ISeekableEffect
{
	EffectRunner.ExecutionHandle seekToAndExecute(EffectEntry effectEntry, float time);
	bool canSeekTo(EffectEntry effectEntry, float time);
}
