/*
 * Keeps male and female VOContainer arrays on one singleton.
 */
using UnityEngine;

public class VOAssetManager : ScriptableSingleton<VOAssetManager>
{	
	public VOContainer[] maleVOs;
	public VOContainer[] femaleVOs;
}
