/*
 * Serialized asset whose only data is an editable array of game objects.
 */
using UnityEngine;

public class GameObjectContainer : ScriptableObject
{
	public GameObject[] gameObjects;
}
