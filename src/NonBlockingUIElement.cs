/*
 * Marks a UI element with the game features it uses, selectable as flags.
 */
using UnityEngine;

public class NonBlockingUIElement : MonoBehaviour
{
	[EnumFlags]
	public GameController.GameFeature usedGameFeatures;
}
