/*
 * Gives an entity a reference name, its GameObject name cut at the first "(", worked out on first
 * call and then cached, so "Bench(Clone)" yields "Bench" and later renames are not picked up.
 */
using System;
using UnityEngine;

public class Entity : MonoBehaviour, NameReferenceableEntity
{
	private bool __loadedReferenceName = false;
	private string __referenceName;

	public virtual string getReferenceName()
	{
		if (!__loadedReferenceName)
		{
			string name = gameObject.name;
			int length = name.IndexOf("(");
			if (length < 0)
			{
				length = name.Length;
			}
				
			__referenceName = name.Substring(0, length);
			__loadedReferenceName = true;
		}

		return __referenceName;
	}
}
