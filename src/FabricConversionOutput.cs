/*
 * Asset that stores a list of event-and-object pairs as its results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FabricConversionOutput : ScriptableObject
{
	public List<MFabricEvent> Results = new List<MFabricEvent>();
}
