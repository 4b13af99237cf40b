/*
 * Asset pairing the SupportLocation prefab to instantiate with the list of per-support settings.
 */
using UnityEngine;


public class SupportConfiguration : ScriptableObject
{
	public SupportLocation supportLocationGO;
	public SupportSettings[] supportSettings;
}
