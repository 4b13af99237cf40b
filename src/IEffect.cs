using UnityEngine;

public interface IEffect
{
	SerializedMonoBehaviour getEffectBehaviour();
	
	/// <summary>
	/// Each call returns its own handle for the run it started.
	/// </summary>
	EffectRunner.ExecutionHandle execute(EffectEntry effectEntry);
	
	/// <summary>
	/// The returned handle is the only thing unlinkEffectBox accepts, so keep it for as long as the
	/// box stays linked.
	/// </summary>
	EffectBoxHandle linkEffectBox(EffectBox effectBox);
	
	void unlinkEffectBox(EffectBoxHandle effectBoxHandle);
	
	AbstractEditorPanel createEditorPanel(EffectEntry effectEntry, RectTransform parentRectTransform);

	/// <summary>
	/// use this to...
	/// ...set effect entry specific default values.
	/// ...allocate resources for the effect entry.
	/// ...keep in mind that this is not called when the effect is loaded from a save game but when the effect has been assigned to an item for the first time.
	/// 
	/// this method is only called once after the effect is assigned to an item.
	/// 
	/// *WARNING*
	/// DO NOT call execute in here otherwise the effect will be previewed in the editor unintentionally.
	/// if you are in need of executing the effect then do it when SaveManager.hasLoaded == true.
	/// </summary>
	/// <param name="effectEntry"></param>
	void initializeOnFirstAssignment(EffectEntry effectEntry);

	/// <summary>
	/// The name and sprite take the entry, so they may differ between entries of the same effect.
	/// </summary>
	string getName(EffectEntry effectEntry);
	
	Sprite getSprite(EffectEntry effectEntry);
}
