using System;
using System.Collections.Generic;

/// <summary>
/// A set of trees the land generator may plant together (one kind of forest); the first tree
/// stands for the set in the generator's list.
/// </summary>
[Serializable]
public class TreesPreset
{
	public bool enabledByDefault = true;

	public TreeList treeGOs = new TreeList();

	/// <summary>
	/// The trees of a preset; the generator drops those whose content is not installed.
	/// </summary>
	[Serializable]
	public class TreeList : List<TreeEntity>
	{
		public int Length => Count;
	}
}
