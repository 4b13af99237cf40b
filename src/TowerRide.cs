using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Abstract flat ride whose adjustable tower height sets which section objects are spawned, the
/// height of its collision box, its price and its ratings; setHeight is the single entry point that
/// updates all of them together.
/// </summary>
public abstract class TowerRide : FlatRide
{
    [SerializeField]
    protected Transform car;
    
    [SerializeField]
    private GameObject topSectionGO;

    [SerializeField]
    protected GameObject[] midSectionsGOs;

    [SerializeField]
    private float additionalTopSectionHeight;

    [SerializeField]
    private BoundingBox towerBoundingBox;

    public CaldavoEvent buildSection;

    public CaldavoEvent destroySection;
    
    [SerializeField]
    protected float baseHeight = 2.0f;

    [SerializeField]
    private float minHeight = 3.0f;
    [SerializeField]
    private float maxHeight = 50.0f;
    [SerializeField]
    private float heightStepSize = 1.0f;
    [SerializeField]
    private float pricePerPiece = 25.0f;

    [SerializeField, Tooltip("At this height the ride will have the given ratings. For lower/higher towers the ratings will scale down/up accordingly")]
    private float idealHeight = 20f;

    [NonSerialized, Serialized]
    private float height = 3.0f;
    /// <summary>
    /// Height the sections were last built for, set by spawnSections, while height is the persisted
    /// logical value.
    /// </summary>
    private float visualHeight = 3.0f;
    /// <summary>
    /// Stays false on a newly placed ride until setHeight actually changes the value, which keeps
    /// canOpen refusing to open the ride.
    /// </summary>
    private bool heightHasBeenChanged;

	private Parkitect.UI.TowerRideHeightHandle heightHandle;

    public delegate void OnHeightChangedHandler(float height);
	public event OnHeightChangedHandler OnHeightChanged;

	List<GameObject> sections = new List<GameObject>();

    protected override void Awake()
    {
        // The car is re-parented to the tower origin before base setup runs, so later positioning
        // is relative to the tower root.
        car.parent = transform;
        car.localPosition = Vector3.zero;
        car.localRotation = Quaternion.identity;

        base.Awake();
    }

	protected override void Reset()
	{
		base.Reset();

        buildSection = new CaldavoEvent() {mObject = SoundAssetManager.Instance.towerBuildSection.mObject};
        destroySection = new CaldavoEvent() {mObject = SoundAssetManager.Instance.towerDestroySection.mObject};
	}

	public override void Initialize()
	{
		base.Initialize();

		// New rides start at minHeight; loaded rides count as already adjusted so they are not
		// blocked from opening.
		if (!isDeserialized)
		{
            height = minHeight;
		}
        else
        {
            heightHasBeenChanged = true;
        }

        spawnSections(height);
        updateSectionBounds();
	}

    public override bool canOpen(out string errorMessage)
    {
        bool baseResult = base.canOpen(out errorMessage);
        if (!baseResult) return baseResult;

        // Checked only after the base checks pass, so base error messages take precedence over
        // this one.
        if (!heightHasBeenChanged)
        {
            errorMessage = I18N.GetString("You need to adjust the height of this ride before it can be opened.");
            return false;
        }

        return baseResult;
    }
	
    public override void onOpenByPlayerFailed()
    {
        base.onOpenByPlayerFailed();
        gameController.cameraController.panToIfOutsideScreenBounds(getTop());
    }

	public virtual void spawnSections(float height)
	{
		visualHeight = height;

		// Every call rebuilds the whole tower, destroying all previously spawned sections
		// including the old top.
		foreach (GameObject section in sections)
		{
            DestroyPart(section);
		}
		sections.Clear();

		// Mid sections fill from baseHeight up to one unit below the top. Example: baseHeight 2,
		// step 1, height 10 gives (10-2-1)/1 = 7 sections at y 2..8, and the top section goes at y
		// 9. If the height is below baseHeight+1, the count is zero or negative, the loop is
		// skipped and only the top is spawned.
		int midSectionCount = Mathf.RoundToInt((height - baseHeight - 1) / heightStepSize);

		for (int i = 0; i < midSectionCount; i++)
		{
            float y = baseHeight + i * heightStepSize;
            GameObject section = GameObject.Instantiate(getSectionGO(i, y));
            section.transform.parent = transform;
            section.transform.localRotation = Quaternion.identity;
            section.transform.localPosition = new Vector3(0, y, 0);

            sections.Add(section);
		}

		GameObject topSection = GameObject.Instantiate(topSectionGO);
		topSection.transform.parent = transform;
		topSection.transform.localRotation = Quaternion.identity;
		topSection.transform.localPosition = new Vector3(0, height - 1, 0);

		sections.Add(topSection);

        // The freshly instantiated sections need colors, lights and mouse colliders applied again.
        var customColors = GetComponent<CustomColorsAbstract>();
        if (customColors != null)
            customColors.apply();
        updateLightEffectsState();
		setLightColors(lightColors);

        MouseCollisions.Instance.addColliders(this);
	}

	public void updateSectionBounds(bool shouldRespawnPlatformTiles = false)
	{
		var bounds = towerBoundingBox.bounds;
		// Only the box's upper y changes; the top section sticks up additionalTopSectionHeight
		// above height.
		bounds.max = new Vector3(bounds.max.x, height + additionalTopSectionHeight, bounds.max.z);
		towerBoundingBox.setBounds(bounds);

        if(shouldRespawnPlatformTiles)
            respawnPlatformTiles();
    }

    /// <summary>
    /// provides the visual and physical gameobject of a section. Note that the section game object does not need to be active and does not need to be a prefab but could also be instanciated. Also it should not be a child of the tower.
    /// </summary>
    /// <param name="sectionIndex">the index of the visual section</param>
    /// <param name="sectionHeight">the height of the section starting from this tower up to the top (not accounting for visual height)</param>
    protected virtual GameObject getSectionGO(int sectionIndex, float sectionHeight)
    {
        // Mid-section prefabs are cycled by index, e.g. with 3 prefabs section 4 uses prefab 1.
        return midSectionsGOs[sectionIndex % midSectionsGOs.Length];
    }

	public float getMinHeight()
	{
		return minHeight;
	}

	public float getMaxHeight()
	{
		return maxHeight;
	}

	public float getHeight()
	{
		return height;
	}
    
    public float getVisualHeight()
    {
        return visualHeight;
    }

	public float getBaseHeight()
	{
		return baseHeight;
	}

	public float getHeightStepSize()
	{
		return heightStepSize;
	}

	public Vector3 getTop()
	{
		return transform.position + (Vector3.up * getHeight());
	}

	public bool canChangeTowerHeightTo(float height)
	{
		// Only growth is tested, so lowering always succeeds. The enlarged box is converted to
		// world space, and any colliding object that is not part of this tower blocks the change.
		height = MathUtility.roundToNearest(height, heightStepSize);

		Collisions collisions = Collisions.Instance;

		if (height > this.height)
		{
			Bounds desiredTowerAreaSize = towerBoundingBox.bounds;
			desiredTowerAreaSize.max = new Vector3(desiredTowerAreaSize.max.x, height + additionalTopSectionHeight, desiredTowerAreaSize.max.z);
			
			desiredTowerAreaSize = towerBoundingBox.transformBounds(desiredTowerAreaSize);

			var collidingObjects = new List<GameObject>();
			collisions.getColliding(collidingObjects, desiredTowerAreaSize, collidesWith);
			for (int i = 0; i < collidingObjects.Count; i++)
			{
				if (!collidingObjects[i].transform.IsChildOf(transform))
				{
					Debug.Log("colliding with " + collidingObjects[i].transform, collidingObjects[i].transform);
					return false;
				}
			}
		}

        return true;
	}

	public virtual void setHeight(float height, bool updateSections = true, bool updateBounds = true)
	{
		// The value is rounded to the step, then clamped. The cost uses the clamped change: step
		// 1, price 25, height 10 to a request of 12.4 gives 12 and deltaMoney -50, which is a
		// charge. Lowering yields a positive refund.
		height = MathUtility.roundToNearest(height, heightStepSize);

		float oldHeight = this.height;
		this.height = Mathf.Clamp(height, minHeight, maxHeight);

        bool heightHasChanged = !height.Equals(oldHeight);
        heightHasBeenChanged |= heightHasChanged;

		float deltaMoney = -(this.height - oldHeight) * pricePerPiece;
		if (deltaMoney != 0)
		{
			// charge or refund the player for the added or removed pieces
			GameController.Instance.park.parkInfo.moneyTransaction(deltaMoney, MonthlyTransactions.Transaction.CONSTRUCTION);

			// spawn money label in the world
			MoneyLabelMerger.Instance.AddLabel(new MoneyLabelMerger.MoneyLabel
			{
				money = deltaMoney,
				worldPosition = getTop(),
				speed = MoneyLabelMerger.MoneyLabel.Speed.SLOW
			});
		}

		if (updateSections)
			spawnSections(this.height);

		// Growing or shrinking the box also rebuilds platform tiles, which is why true is passed
		// here.
		if (updateBounds)
			updateSectionBounds(true);

        if(heightHasChanged)
            OnHeightChanged?.Invoke(height);
			
	}

    public override void onStartEditing()
    {
        base.onStartEditing();

        // The height handle lives only while editing; the null check covers stopping without a
        // handle.
        heightHandle = Instantiate(UIAssetManager.Instance.towerRideHeightHandleGO);
        heightHandle.setTowerRide(this);
    }

    public override void onStopEditing()
    {
        base.onStopEditing();

        if(heightHandle != null)
            Destroy(heightHandle.gameObject);
    }

    public override void onStopRide()
    {
        base.onStopRide();

        // The stored duration is refreshed only while stats are current.
        if(!statsAreOutdated)
            approximateRideDuration = getDuration();
    }

    public override float getExcitementRating()
    {
        // Each of the three ratings is the base rating scaled by the height curve and by the
        // subclass factor.
        return base.getExcitementRating() * getHeightRatingMultiplicator() * getRatingMultiplicator();
    } 

    public override float getIntensityRating()
    {
        return base.getIntensityRating() * getHeightRatingMultiplicator() * getRatingMultiplicator();
    }

    public override float getNauseaRating()
    {
        return base.getNauseaRating() * getHeightRatingMultiplicator() * getRatingMultiplicator();
    }

    private float getHeightRatingMultiplicator()
    {
        // The ratio of height to idealHeight drives the curve. Below 1 it eases from 0 to 1: with
        // ideal 20 and height 10, the ratio is 0.5 and the distance is 0.5, giving 1 -
        // (0.5-0.2)/(0.4-0.4+1) = 0.7. A height of 0 gives 1 - 0.6/0.6 = 0. At or above ideal it
        // grows as a square root, e.g. height 80 gives 2.
        float halfDistancePoint = (float) height / idealHeight;
        if (halfDistancePoint < 1)
        {
            float distance = 1 - halfDistancePoint;
            float fadeOutStart = .4f;
            return 1 - ((distance - distance * fadeOutStart) / (fadeOutStart - distance * 2 * fadeOutStart + 1));
        }
        return Mathf.Sqrt(halfDistancePoint);
    }

    protected virtual float getRatingMultiplicator()
    {
        return 1f;
    }

	public override float getBasePrice()
	{
		// The base price already includes the pieces up to minHeight, so getRealPrice adds only
		// the pieces above it, matching what setHeight charges.
		return price + (minHeight * pricePerPiece);
	}

	public override float getRealPrice()
	{
        return base.getRealPrice() + ((height - minHeight) * pricePerPiece);
	}
}
