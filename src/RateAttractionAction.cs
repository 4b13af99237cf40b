/*
 * Rates an attraction for the person leaving it, and applies every effect of that rating inside
 * initialize: the attraction's score, the person's intensity bracket, favourite tracking,
 * thoughts, an optional ride photo purchase and a revisit cooldown. The rating blends price
 * satisfaction, intensity match and excitement, then scales the result by how long the person
 * spent since entering. Animations, sounds and the photo purchase are queued through
 * ExecuteOnMainThread. run only waits out a cheer animation queued in initialize, then succeeds.
 */
using BehaviourTree;
using UnityEngine;
using Random = System.Random;

public class RateAttractionAction : Node
{
    private string inAttraction;

    private Attraction attraction;
    private Person person;

    private float rating;

    public RateAttractionAction(string inAttraction)
    {
        this.inAttraction = inAttraction;
    }

    public override void initialize(DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
    {
        base.initialize(dataContext, isDeserialized, serializationContext);
        // When restored from a multiplayer snapshot nothing is computed again, so the rating and
        // its effects are skipped.
        if (isDeserialized && serializationContext.isContext(SerializationContext.Context.Multiplayer)) return;

        attraction = dataContext.get<Attraction>(inAttraction);
        person = dataContext.person;

        // -1 marks that no fee was recorded on entry; the attraction's current entrance fee is
        // used instead.
        float entranceFeePaid = person.entranceFeePaidWhenEnteringAttraction != -1 ? person.entranceFeePaidWhenEnteringAttraction : attraction.entranceFee;
        float pricePayedSatisfaction = person.ratePriceStatisfaction(entranceFeePaid, attraction.calculateValueFor(person), attraction.getUnlocalizedName());
        // Product of two ramps. The first compares the time since entering with 75% of the
        // duration. The second is 1 for durations up to 600 and falls to 0 at 1200. Example:
        // duration 800 with 300 elapsed gives 300/600 = 0.5 times (1200-800)/600 ≈ 0.67, about
        // 0.33.
        float attractionQueueTimeFactor = Mathf.InverseLerp(0, attraction.getDuration() * 0.75f, ParkInfo.ParkTime - person.lastAttractionEnterTime) * Mathf.InverseLerp(1200,600,attraction.getDuration());

        // Tracked rides that last less than 30 sec feel too short and get a lower rating.
        // Default shaped rides are exempt from this since we can't control their duration.
        if (attraction is TrackedRide && !(attraction is TransportRide))
        {
            // Example: a 15 second ride multiplies the factor by 0.5; rides of 30 seconds or more
            // leave it unchanged.
            attractionQueueTimeFactor *= Mathf.InverseLerp(0, 30, attraction.getDuration());
        }
        // Overrides both ramps, so these attractions are rated on price, intensity and excitement
        // alone.
        if (attraction is TransportRide || attraction.statsAreOutdated) //make transport rides always featureless
        {
            attractionQueueTimeFactor = 1;
        }
        // Lerp clamps its input, so even a total intensity mismatch still contributes 0.25.
        float intensityBracketRating = Mathf.Lerp(0.25f, 1, attraction.calculateIntensityBracketMatch(person));

        // Weighted mean with weights 1.5, 1 and 0.65 (sum 3.15), clamped to 0..1. Example: price
        // 0.8, intensity 1 and excitement 0.6 give (1.2+1+0.39)/3.15 ≈ 0.82 before the time
        // factor.
        rating = Mathf.Clamp01((pricePayedSatisfaction*1.5f + intensityBracketRating + attraction.getExcitementRating()*0.65f) / (1.5f+1+0.65f)) * attractionQueueTimeFactor;
        person.widenIntensityBracket(rating);
        person.lastAttractionEnterTime = 0;
        attraction.receiveRating(rating);

        if (rating > 0.5f) // When a guest is getting out of a good ride, they'll clap or cheer for the ride.
        {
            var guest = person as Guest;
            if (SerializedMonoBehaviour.exists(guest))
            {
                // Strictly greater, so an equal rating keeps the earlier favourite.
                if (rating > guest.favoriteAttractionSatisfaction)
                {
                    guest.setFavoriteAttraction(attraction, rating);
                }

                // Cheering happens only when this ride is now the guest's favourite.
                if (guest.favoriteAttraction == attraction)
                {
                    if (person.isVisible || CommandController.Instance.isInMultiplayerMode())
                    {
                        ExecuteOnMainThread.add<ActionAnimatorPlay>().set(person.animator, Person.animationCheer);
                        ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(person.voiceContainer.cheer, person.ownTransform);

						// Makes run return RUNNING until the cheer finishes.
						waitForAnimation(Person.animationCheer, 1);
                    }
                }
            }
        }

        if (rating > 0.75f)
        {
            // A free ride never counts as a good deal.
            if (entranceFeePaid > 0 && pricePayedSatisfaction > 0.9f)
                person.think(new Thought(I18N.GetString("{0} was a really good deal!", attraction.getCustomizedColorizedName()), Thought.Emotion.HAPPY, attraction));
            else
                person.think(new Thought(I18N.GetString("{0} was awesome!", attraction.getCustomizedColorizedName()), Thought.Emotion.HAPPY, attraction));


            // The photo is offered only on tracked rides, and only after guestWantsToBuyPicture's
            // camera checks and random roll pass.
            if (attraction is TrackedRide trackedRideAttraction && guestWantsToBuyPicture(person as Guest, attraction, rating))
            {
                RidePhoto ridePhoto = ScriptableSingleton<AssetManager>.Instance.getPrefab<RidePhoto>(Prefabs.RidePhoto);
                float valueFor = ridePhoto.calculateValueFor(person, rating);
                float photoPrice = (attraction as TrackedRide).photoPrice;
                // Below 0.2 price satisfaction the guest refuses angrily; otherwise affordability
                // is checked.
                if (person.calculatePriceStatisfaction(photoPrice, valueFor) < 0.2f)
                {
                    person.think(new Thought(GlobalStrings.notPayingThatMuchForItemFromLocation(ridePhoto.getColorizedName(), attraction.getCustomizedColorizedName()), Thought.Emotion.ANGRY, attraction));
                }
                else
                {
                    if (person.Money < photoPrice)
                    {
                        person.think(new Thought(GlobalStrings.cantAffordItemFromLocation(ridePhoto.getColorizedName(), attraction.getCustomizedColorizedName()), Thought.Emotion.NEUTRAL, attraction));
                        person.neededMoreMoneyTimes++;
                        return;
                    }

                    // The purchase itself is queued to run on the main thread.
                    ExecuteOnMainThread.add<ActionBuyRidePhoto>().set(person, attraction as TrackedRide);
                }
            }
        } else if (rating <= 0.25f)
        {
            if (pricePayedSatisfaction < 0.5f)
                person.think(new Thought(I18N.GetString("{0} was not worth the money!", attraction.getCustomizedColorizedName()), Thought.Emotion.ANGRY, attraction));
            else
                person.think(new Thought(I18N.GetString("{0} was a waste of time!", attraction.getCustomizedColorizedName()), Thought.Emotion.ANGRY, attraction));

            if (person.isVisible)
            {
                ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(person.voiceContainer.disappointed, person.ownTransform, false);
            }
        }
        else if (attraction.getIntensityRating() > 1)
        {
            person.think(new Thought(I18N.GetString("{0} was intense...", attraction.getCustomizedColorizedName()), Thought.Emotion.SICK, attraction));
        }

        // Quadratic that falls from 1 at rating 0 to 0 at rating 1. Example: rating 0.5 gives
        // 0.208 - 0.917 + 1 ≈ 0.29, so RoundToInt(0.29*120) = 35.
        float cooldownRating = Mathf.Clamp01(0.833333f * rating * rating - 1.83333f * rating + 1);
        person.setCooldownOn(attraction, Mathf.RoundToInt(cooldownRating * 120)); // from 2 hours -> 0 minutes
    }
    
    /// <summary>
    /// Returns false unless the tracked ride can build ride cameras and has them. Otherwise it
    /// compares a random value with the photo prefab's interest, which is computed for this node's
    /// person and the rating. Callers must pass a TrackedRide, because the cast result is used
    /// directly.
    /// </summary>
    private bool guestWantsToBuyPicture(Guest guest, Attraction attraction, float rating)
    {
        var trackedRide = attraction as TrackedRide;
        if (!trackedRide.canBuildRideCamera)
            return false;

        if (!trackedRide.hasRideCameras())
            return false;

        float interest = ScriptableSingleton<AssetManager>.Instance.getPrefab<RidePhoto>(Prefabs.RidePhoto).calculateInterestFor(person, attraction, rating);
        return RandomGenerator.Instance().value <= interest;
    }

    protected override Result run(float deltaTime, DataContext dataContext)
    {
        tickWaitingForAnimation(deltaTime);

        if (isWaitingForAnimation()) return Result.RUNNING;

        return Result.SUCCESS;
    }
}
