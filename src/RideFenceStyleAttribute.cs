/*
 * Property attribute with no data; any effect comes from code that checks for it.
 */
using UnityEngine;

public class RideFenceStyleAttribute : PropertyAttribute
{
    public RideFenceStyleAttribute()
	{
	}
}
