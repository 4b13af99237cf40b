/*
 * Empty PropertyAttribute; it carries no data and acts only as a field marker.
 */
using UnityEngine;

public class BuildableObjectGroupTagProperty : PropertyAttribute
{
}
