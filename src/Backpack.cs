/*
 * Wearable product that requires a CustomColors component on the same GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(CustomColors))]
public class Backpack : WearableProduct
{
}
