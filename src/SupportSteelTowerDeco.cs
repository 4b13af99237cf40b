/*
 * Decoration that owns a steel tower support piece placed under its own tile. Initialize, preview
 * positioning and terraforming all go through updateSupport: the first call creates and
 * initializes the support as a child, and later calls move it and rebuild it. A placed deco
 * removes itself when a rebuild fails, while a preview stays. After each success, custom colours
 * are applied and bounding volumes are registered again.
 */
using UnityEngine;

public class SupportSteelTowerDeco : Deco, IOnPreviewRendered, ITerraformListener
{
	public GameObject supportGO;
	
	private SupportSteelTower supportInstance;
	private CustomColors customColors;

	public void onPreviewRendered()
	{
		// The preview shows only the first piece of the support prefab, not a full tower.
		GameObject deco = Instantiate(this.supportGO.GetComponent<SupportSteelTower>().supportGOs[0]);
		deco.transform.parent = this.transform;
		deco.transform.localPosition = Vector3.zero;
		deco.transform.localRotation = Quaternion.identity;
	}

	public override void Initialize() {
		base.Initialize();

		this.customColors = this.GetComponent<CustomColors>();
		this.updateSupport();
	}

	public override void onPositionedForPreview() {
		base.onPositionedForPreview();

		this.updateSupport();
	}

	private void updateSupport() {
		if (this.supportInstance != null) {
			// The support sits one unit above the deco and uses whole tile coordinates for x and
			// z.
			this.supportInstance.x = Mathf.FloorToInt(this.transform.position.x);
			this.supportInstance.y = this.transform.position.y + 1;
			this.supportInstance.z = Mathf.FloorToInt(this.transform.position.z);

			// A failed rebuild kills only placed decos, so a preview can be moved over invalid
			// ground without being destroyed.
			if (this.supportInstance.rebuild()) {
				this.onUpdated();
			} else if (!this.isPreview) {
				this.Kill();
			}
		} else {
			this.supportInstance = Instantiate(this.supportGO).GetComponent<SupportSteelTower>();
			// The support is created with hasCollision set to false.
			this.supportInstance.hasCollision = false;

			this.supportInstance.x = Mathf.FloorToInt(this.transform.position.x);
			this.supportInstance.y = this.transform.position.y + 1;
			this.supportInstance.z = Mathf.FloorToInt(this.transform.position.z);

			this.supportInstance.transform.parent = this.transform;
			this.supportInstance.transform.localPosition = Vector3.zero;
			this.supportInstance.transform.localRotation = Quaternion.identity;

			// Links the support to this deco through its serializedMonoBehaviour field before
			// Initialize runs.
			this.supportInstance.serializedMonoBehaviour = this;

			this.supportInstance.Initialize();

			this.onUpdated();
		}
	}

	private void onUpdated() {
		if (this.customColors != null) {
			this.customColors.apply();
		}

		// Bounding volumes are registered again because the support's shape may have changed.
		this.registerBoundingVolumes();
	}


	public void onTerraformed() {
		this.updateSupport();
	}

	/// <summary>
	/// Previews of this deco do not wobble.
	/// </summary>
	public override float previewWobbleMultiplier() {
		return 0;
	}
}
