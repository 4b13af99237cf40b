/*
 * Builds one entry in the attraction builder list. setObject fills in the size, DLC icon and
 * blueprint count for an attraction prefab, and updatePrice and getTooltip supply the price label
 * and the hover text. renderItemEntry chooses how the preview image is made: tracked rides and
 * boat rides get a hand-assembled scene of preview-only instances that is queued on
 * PreviewRenderer, and every other attraction uses the base preview. Both custom paths report back
 * through onItemRendered, whether the texture comes from the cache or from a fresh render.
 * buildBlueprint opens the blueprint window filtered to this entry's ride.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Assertions;

namespace Parkitect.UI
{
	public class AttractionBuilderEntry : UIItemEntry
	{
		/// <summary>
		/// Shown only for flat rides, as footprint text such as "3x4".
		/// </summary>
		public TextMeshProUGUI sizeText;
		/// <summary>
		/// Visible only when the attraction has a nonzero dlcID.
		/// </summary>
		public Image dlcIcon;

		[SerializeField]
		private TextMeshProUGUI blueprintCountText;
		[SerializeField]
		private Button blueprintButton;

		/// <summary>
		/// Shared by every entry and cleared at the start of each getTooltip call, so only the
		/// returned string may be kept, never the builder itself.
		/// </summary>
		private static System.Text.StringBuilder tooltipBuilder = new System.Text.StringBuilder();

		protected override void Awake()
		{
			base.Awake();
			//build blueprints only if this is the park (we are not [locally or remotely] editing a scenario)
			blueprintButton.gameObject.SetActive(!(GameController.Instance.park.scenario is BuildChallengeScenario));
		}

		public override void setObject(SerializedMonoBehaviour itemPrefab)
		{
			try
			{
				// An exception from the base setup is logged and not rethrown, so size, DLC icon
				// and blueprint count are still filled in afterwards.
				base.setObject(itemPrefab);
			}
			catch (System.Exception ex)
			{
				Debug.Log("Could not set " + this.item.name + " as item in AttractionBuilderEntry");
				Debug.LogError(ex);
			}

			if (itemPrefab is FlatRide)
			{
				FlatRide flatRide = itemPrefab as FlatRide;
				if (flatRide != null)
					sizeText.text = flatRide.zSize + "x" + flatRide.xSize;
				sizeText.gameObject.SetActive(true);
			}
			else
			{
				sizeText.gameObject.SetActive(false);
			}

			Attraction attraction = itemPrefab as Attraction;
			dlcIcon.gameObject.SetActive(attraction.dlcID != 0);
			if (attraction.dlcID != 0)
			{
				// The icon sprite comes from the DLC entry that AssetManager returns for this
				// dlcID.
				dlcIcon.sprite = AssetManager.Instance.getDLC(attraction.dlcID).objectIcon;
			}

			bool listAvailable = true;
			// Shows how many blueprints BlueprintManager holds for this item's reference name,
			// formatted as a number.
			blueprintCountText.text = listAvailable ?  TextUtility.formatNumber(BlueprintManager.Instance.getBlueprintsFor(item.getReferenceName()).Count) : "???";
		}
		
		protected override void updatePrice()
		{
			// Vehicle rides show their BuildableObject base price followed by "+". Nothing is
			// written if that component or priceText is missing.
			if (this.item is VehicleRide)
			{
				var building = this.item.GetComponent<BuildableObject>();
				if (building != null && priceText != null)
				{
					priceText.text =  TextUtility.formatPrice(building.getBasePrice()) + "+";
				}
			}
			else
				base.updatePrice();
		}

		protected override string getTooltip(SerializedMonoBehaviour item)
		{
			tooltipBuilder.Clear();

			Attraction attraction = item as Attraction;
			// The bold name comes first. Each later block is separated by a blank line, except the
			// scenic explanation, which follows the description on the next line.
			tooltipBuilder.Append("<b>" + attraction.getName() + "</b>");

			int existingCount = 0;
			// Counts the attractions already in the park that share this prefab's reference name.
			// The line is added only when that count is above zero.
			foreach (Attraction existingAttraction in GameController.Instance.park.getAttractions())
			{
				if (existingAttraction.getReferenceName() == attraction.getReferenceName())
					existingCount++;
			}
			if (existingCount > 0)
			{
				tooltipBuilder.AppendLine().AppendLine().Append(GlobalStrings.getExistingCountInParkString(existingCount));
			}

			if (!string.IsNullOrEmpty(attraction.description))
			{
				tooltipBuilder.AppendLine().AppendLine().Append(I18N.GetString(attraction.description));
			}

			if (attraction.isScenicRide)
			{
				tooltipBuilder.AppendLine().Append(GlobalStrings.SCENIC_RIDE_EXPLANATION);
			}

			if (attraction is FlatRide)
			{
				FlatRide flatRide = attraction as FlatRide;

				tooltipBuilder.AppendLine().AppendLine();
				tooltipBuilder.AppendLine(I18N.GetString("<b>Excitement:</b> {0}", TextUtility.formatExcitementRating(flatRide.excitementRating)));
				tooltipBuilder.AppendLine(I18N.GetString("<b>Intensity:</b> {0}", TextUtility.formatIntensityRating(flatRide.intensityRating)));
				tooltipBuilder.Append(I18N.GetString("<b>Nausea:</b> {0}", TextUtility.formatNauseaRating(flatRide.nauseaRating)));
			}

			bool appendedPopularityModifiers = false;
			// Only a rainProtection strictly above 0.5 adds the rain line, and at most one
			// temperature line is added because HOT and COLD exclude each other. For example,
			// rainProtection 0.8 with HOT gives a blank line, the rain text, a line break, then
			// the hot-weather text.
			if(attraction.rainProtection > 0.5f)
			{
				appendPopularityModifier(GlobalStrings.POPULARITY_ICON_RAIN + " " + GlobalStrings.POPULARITY_INCREASE_RAIN, appendedPopularityModifiers);
				appendedPopularityModifiers = true;
			}

			if(attraction.temperaturePreference == TemperaturePreference.HOT)
			{
				appendPopularityModifier(GlobalStrings.POPULARITY_ICON_HIGH_TEMPERATURE + " " + GlobalStrings.POPULARITY_INCREASE_HIGH_TEMPERATURES, appendedPopularityModifiers);
				appendedPopularityModifiers = true;
			}
			else if(attraction.temperaturePreference == TemperaturePreference.COLD)
			{
				appendPopularityModifier(GlobalStrings.POPULARITY_ICON_LOW_TEMPERATURE + " " + GlobalStrings.POPULARITY_INCREASE_LOW_TEMPERATURES, appendedPopularityModifiers);
				appendedPopularityModifiers = true;
			}

			return tooltipBuilder.ToString();
		}

		/// <summary>
		/// The first modifier gets a blank line before it so that the group stands apart from the
		/// ratings or description. Each later modifier starts on the next line.
		/// </summary>
		private void appendPopularityModifier(string text, bool hasAppendedPopularityModifiers)
		{
			if (!hasAppendedPopularityModifiers)
			{
				tooltipBuilder.AppendLine().AppendLine();
			}
			else
			{
				tooltipBuilder.AppendLine();
			}

			tooltipBuilder.Append(text);
		}
		
		public void buildBlueprint()
		{
			// Only flat rides use the "Flat Rides/" filter; every other attraction, boat rides
			// included, uses "Tracked Rides/" followed by the unlocalized name.
			BlueprintWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<BlueprintWindow>(UIAssetManager.Instance.blueprintWindowGO);

			Attraction attraction = this.item as Attraction;
			if (attraction is FlatRide)
			{
				window.loadFilteredBy("Flat Rides/" + attraction.getUnlocalizedName());
			}
			else
			{
				window.loadFilteredBy("Tracked Rides/" + attraction.getUnlocalizedName());
			}
		}
		
		protected override void renderItemEntry(bool cache)
		{
			// TrackedRide is tested before BoatRide. Any other attraction falls back to the base
			// preview.
			if (item is TrackedRide)
			{
				renderItemEntryTrackedRide(cache);
			}
			else if (item is BoatRide)
			{
				renderItemEntryBoatRide(cache);
			}
			else
			{
				base.renderItemEntry(cache);
			}
		}

		protected void renderItemEntryBoatRide(bool cache)
		{
			// Without a target image nothing is rendered and no preview objects are created.
			if (rawImage == null)
			{
				return;
			}
			
			rawImage.texture = UIAssetManager.Instance.loadingTexture;

			var itemPrefab = (BoatRide)item;

			// cache
			if (cache)
			{
				// When caching is requested and a texture exists, it goes straight to
				// onItemRendered and no preview objects are built.
				var cachedTexture = PreviewRenderer.Instance.fetchFromCache(item.gameObject);
				if (cachedTexture != null)
				{
					onItemRendered(item.gameObject, cachedTexture);
					return;
				}
			}

			// Container for the assembled preview. It is the object handed to the renderer below.
			var gameObject = new GameObject("BoatRidePreview");

			// init boat ride
			var boatRideInstance = Instantiate(itemPrefab);
			boatRideInstance.canBeRefunded = false;
			boatRideInstance.dontSerialize = true;
			boatRideInstance.isPreview = true;
			boatRideInstance.Initialize();

			// moving BoatRide's layer to default, so it gets rendered on the preview but won't be raycasted by the camera controller
			boatRideInstance.gameObject.layer = 0;

			// The platform is parented under the ride instance and flagged so that it neither
			// registers a block nor renders on start.
			var platformInstance = Instantiate(itemPrefab.boatRidePlatformGO);
			platformInstance.canBeRefunded = false;
			platformInstance.dontSerialize = true;
			platformInstance.isPreview = true;
			platformInstance.dontRegisterBlock = true;
			platformInstance.dontRenderOnStart = true;
			platformInstance.transform.parent = boatRideInstance.transform;
			platformInstance.Initialize();

			var boats = new System.Collections.Generic.List<Boat>();
			// Builds exactly one boat, created as vehicle 0 of a train of 1.
			for (int i = 0; i < 1; i++)
			{
				var boat = itemPrefab.getVehicleInstantiator().instantiateVehicle(i, 1) as Boat;
				boat.dontSerialize = true;
				boat.isPreview = true;

				boat.Initialize();

				boat.setRestraintsClosed();

				boats.Add(boat);
			}

			for (int i = 0; i < boats.Count; i++)
			{
				var boat = boats[i];

				// Each boat sits at the platform's origin with no local rotation.
				boat.transform.parent = platformInstance.transform;
				boat.transform.localPosition = Vector3.zero;
				boat.transform.localRotation = Quaternion.identity;
			}

			boatRideInstance.transform.parent = gameObject.transform;
			// The ride is turned to face +x inside the container.
			boatRideInstance.transform.forward = Vector3.right;

			// The container stays inactive while queued. It is flagged as a manually prepared
			// instance, the cache flag is passed on, and the result arrives at onItemRendered.
			gameObject.SetActive(false);

			var renderQueueEntry = new RenderQueueEntry();
			renderQueueEntry.itemPrefab = gameObject;
			renderQueueEntry.isManuallyPreparedInstance = true;
			renderQueueEntry.onRenderedHandler = onItemRendered;
			renderQueueEntry.cache = cache;
			PreviewRenderer.Instance.render(renderQueueEntry);
		}

		protected void renderItemEntryTrackedRide(bool cache)
		{
			if (rawImage == null)
			{
				return;
			}

			rawImage.texture = UIAssetManager.Instance.loadingTexture;

			var itemPrefab = (TrackedRide)item;

			// cache
			if (cache)
			{
				var cachedTexture = PreviewRenderer.Instance.fetchFromCache(item.gameObject);
				if (cachedTexture != null)
				{
					onItemRendered(item.gameObject, cachedTexture);
					return;
				}
			}

			// Same pattern as the boat preview: a container holding a preview-only ride, a fresh
			// Track4 with a single straight segment, and a short train placed on it.
			var gameObject = new GameObject("TrackedRidePreview");

			// init tracked ride
			var trackedRideInstance = Instantiate(itemPrefab);
			trackedRideInstance.canBeRefunded = false;
			trackedRideInstance.dontSerialize = true;
			trackedRideInstance.isPreview = true;
			
			// moving TrackedRide's layer to default, so it gets rendered on the preview but won't be raycasted by the camera controller
			trackedRideInstance.gameObject.layer = 0;

			// replace track
			var track = AssetManager.Instance.instantiatePrefab<Track4>(Prefabs.Track);
			trackedRideInstance.Track = track;
			track.dontSerialize = true;
			track.isPreview = true;

			trackedRideInstance.Initialize();
			track.Initialize();
			
			// place cars
			var cars = new System.Collections.Generic.List<Car>();
			float trainLength = 0;

			// Car count is min(min(minTrainLength + 2, defaultTrainLength), maxTrainLength). For
			// example, min 1, default 4 and max 6 give min(min(3, 4), 6) = 3 cars.
			var trainLengh = Mathf.Min(Mathf.Min(itemPrefab.getVehicleInstantiator().minTrainLength + 2, itemPrefab.getVehicleInstantiator().defaultTrainLength), itemPrefab.getVehicleInstantiator().maxTrainLength);
			
			for (int i = 0; i < trainLengh; i++)
			{
				var car = trackedRideInstance.getVehicleInstantiator().instantiateVehicle(i, (int)trainLengh) as Car;
				
				car.track = track;
				car.dontSerialize = true;
				car.isPreview = true;

				car.Initialize();
				car.setRestraintsClosed();

				// Sums each car's axis length plus its front and back offsets to get the full
				// train length that the track must hold.
				trainLength += car.lengthAxis + car.offsetFront + car.offsetBack;

				cars.Add(car);
			}

			// One unit longer than the train, which leaves 0.5 spare at each end.
			var totalTrackLength = trainLength + 1;

			// The curve points are built around x = -100 rather than the origin.
			var basePosition = new Vector3(-100, 0, 0);

			var straight = AssetManager.Instance.instantiatePrefab<Straight4>(Prefabs.Straight);
			var curve = new CubicBezier();

			// The four control points are evenly spaced along the x axis at the same height, so
			// the cubic Bezier is a straight line of length totalTrackLength centred on
			// basePosition.
			curve.p0 = basePosition + new Vector3(-totalTrackLength/2, 0, 0);
			curve.p1 = basePosition + new Vector3(-totalTrackLength/4, 0, 0);
			curve.p2 = basePosition + new Vector3(totalTrackLength/4, 0, 0);
			curve.p3 = basePosition + new Vector3(totalTrackLength/2, 0, 0);
			
			straight.addCurve(curve);
			track.addSegment(straight, 0);

			straight.canBeRefunded = false;
			straight.dontSerialize = true;
			straight.isPreview = true;
			straight.Initialize();

			float distanceToNextCar = 0f;
			for (int i = 0; i < cars.Count; i++)
			{
				var car = cars[i];
	
				car.transform.parent = straight.transform;
				// The distance passed from parameter 1 is -0.5 minus the length of all earlier
				// cars minus this car's front offset. For example, with car lengths of 3 the
				// distances are -0.5-f, -3.5-f, -6.5-f, and so on, so the cars follow one another
				// without overlapping.
				car.reposition(0, track.getTForDistance(1f, -(totalTrackLength-trainLength)/2f-distanceToNextCar-car.offsetFront, 0), 0, null);
				// Setting previousTrackPosition to the new position before repositionInWorld means
				// the car starts with no prior movement.
				car.previousTrackPosition = car.currentTrackPosition;
				car.repositionInWorld();

				distanceToNextCar += car.lengthAxis + car.offsetBack + car.offsetFront;
			}
			
			trackedRideInstance.transform.parent = gameObject.transform;
			// The ride is placed at (100, 0, 0) inside the container, the opposite of the offset
			// used for the curve points.
			trackedRideInstance.transform.localPosition = -basePosition;

			gameObject.SetActive(false);

			var renderQueueEntry = new RenderQueueEntry();
			renderQueueEntry.itemPrefab = gameObject;
			renderQueueEntry.isManuallyPreparedInstance = true;
			renderQueueEntry.onRenderedHandler = onItemRendered;
			renderQueueEntry.cache = cache;
			PreviewRenderer.Instance.render(renderQueueEntry);
		}
	}
}
