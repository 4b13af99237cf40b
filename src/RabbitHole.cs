/*
 * Component that only stores a seat count set in the inspector.
 */
using UnityEngine;

public class RabbitHole : MonoBehaviour
{
    public int seatCount;
}
