/*
 * Marker attribute built on Unity's PropertyAttribute that adds no members.
 */
using UnityEngine;

public class KeyMappingAttribute : PropertyAttribute
{

}
