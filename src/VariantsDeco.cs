using UnityEngine;

/// <summary>
/// A deco which enables the placement of multiple variants of a deco.
/// Every index selects a different GameObject.
/// </summary>
public class VariantsDeco : Deco, IOnPreviewRendered {
	public GameObject[] variantGOs;
	
	/// <summary>
	/// The index (array) number of the variant that's been placed
	/// This ID is applied when the deco is saved
	/// </summary>
	[Serialized]
	private int variant = 0;

	public void onPreviewRendered() {
		this.instantiateVariant(0);
	}

	/// <summary>
	/// Called when the VariantsDeco is finished initializing
	/// </summary>
	public override void Initialize() {
		base.Initialize();

		// New placements pick a random variant; loaded ones keep the saved index and previews use
		// the one set by the preview.
		if (!this.isDeserialized && !this.isPreview) {
			// Upper bound is exclusive, so the index stays within variantGOs; an empty array would
			// fail here.
			this.variant = RandomGenerator.Instance().Range(0, this.variantGOs.Length);
		}

		this.instantiateVariant(this.variant);
	}

	private void instantiateVariant(int variantNr) {
		GameObject a = Object.Instantiate(this.variantGOs[variantNr]);
		a.transform.parent = this.transform;
		a.transform.localPosition = Vector3.zero;
		a.transform.localRotation = Quaternion.identity;
		a.transform.localScale = Vector3.one;
	}
}
