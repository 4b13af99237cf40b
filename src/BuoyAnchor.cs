/*
 * Marks where the anchor string attaches.
 */
using UnityEngine;

public class BuoyAnchor : MonoBehaviour
{
    public Transform hookPosition;
}
