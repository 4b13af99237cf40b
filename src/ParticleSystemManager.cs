/*
 * Names the fireworks and particle system prefabs that can be chosen, such as death, drowning,
 * burst and plop effects.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using Object = UnityEngine.Object;

public enum FireworksPrefab
{
	HugeFireworks,
	SampleFireworks
}
public enum ParticleSystemPrefab
{
	death_ghost,
	drowning_splashdown,
	drowning_splashdown_lava,
	leafy_burst,
	needly_burst,
	paint_blobs,
	plop_1tile,
	plop_ride,
	plop_small,
	vomit_globs
}
