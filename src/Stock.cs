/*
 * Tracks resource quantities by reference name for a single holder and raises OnContentChanged
 * after every modification. Prefab and Resource overloads resolve to a name and then use the
 * string versions. Only the name-to-amount map is saved, and resources that cannot be resolved are
 * dropped when loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Stock : SerializedRawObject
{
	[NonSerialized] public Dictionary<string, float> resourceNameContentAssoc = new Dictionary<string, float>();
	public MainThreadEvent OnContentChanged = new MainThreadEvent();

	public void modify(ScriptableObjectPrefab resourcePrefab, float amount) {
		this.modify( ScriptableSingleton<AssetManager>.Instance.resolveScriptableObjectName( resourcePrefab ), amount );
	}
	
	public void modify(Resource resource, float amount)
	{
		modify( resource.getReferenceName(), amount );
	}

	public void modify(string resourceName, float amount)
	{
		// A missing key starts at 0. Negative amounts subtract, with no lower limit, so a stock
		// can go below zero.
		float currentAmount = 0;
		if(resourceNameContentAssoc.ContainsKey(resourceName))
			currentAmount = resourceNameContentAssoc[resourceName];

		currentAmount += amount;
		
		resourceNameContentAssoc[resourceName] = currentAmount;
		OnContentChanged.raise();
	}

	public float getAmount( ScriptableObjectPrefab resourcePrefab ) {
		return this.getAmount( ScriptableSingleton<AssetManager>.Instance.resolveScriptableObjectName( resourcePrefab ) );
	}

	public float getAmount(Resource resource)
	{
		return getAmount( resource.getReferenceName() );
	}

	public float getAmount(string resourceName)
	{
		// A null name, e.g. from an unresolved prefab, reads as 0 instead of failing the
		// dictionary lookup.
		if(resourceName == null)
			return 0;
		
		if(resourceNameContentAssoc.ContainsKey(resourceName))
			return resourceNameContentAssoc[resourceName];
		
		return 0;
	}

	public bool containsEnough(Resource resource, float amount)
	{
		// A request of zero or less is always satisfied, even for a resource the stock has never
		// held.
		if(amount <= 0f)
			return true;
		return getAmount(resource) >= amount;               
	}

	public override void serialize( SerializationContext context, System.Collections.Generic.Dictionary<string,object> values )
	{
		base.serialize( context, values );

		values.Add( "content", this.resourceNameContentAssoc );
	}
	
	public override void deserialize( SerializationContext context, System.Collections.Generic.Dictionary<string,object> values )
	{
		base.deserialize( context, values );

		var dict = (System.Collections.Generic.Dictionary<string,object>)values["content"];

		foreach( string key in dict.Keys ) {
			if ( ScriptableSingleton<AssetManager>.Instance.getReferenceableScriptableObject<Resource>( key ) != null ) {
				// Saved numbers come back as double, so each one is unboxed as double and then
				// narrowed to float.
				this.resourceNameContentAssoc[key] = ( float ) ( double ) dict[key];
				continue;
			}
			
			Debug.LogWarning( "There's no resource named " + key );
		}
	}
}
