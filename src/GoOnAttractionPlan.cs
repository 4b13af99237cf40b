/*
 * Picks an attraction for a guest and walks them to the center of its queue, leaving the path and
 * the station entry to GoToPlan. The attraction is either fixed by the constructor or, when none
 * is set, drawn in setupPreconditions by a chance-weighted pick among up to three acceptable
 * attractions found on a randomized scan. Initialize registers the guest with the chosen entrance,
 * and onChangeAwayFromThisPlan unregisters them. Failure and arrival both set cooldowns, and
 * failure also leaves a thought that depends on why no ride could be used.
 */
using System.Collections.Generic;
using UnityEngine;

public class GoOnAttractionPlan : GoToPlan
{
    /// <summary>
    /// Upper bound on candidates collected before the weighted pick; it also sizes the three
    /// candidate arrays in setupPreconditions.
    /// </summary>
    private const int attractionsToConsider = 3;

    [SerializedReference] private Attraction goToAttraction;

    [SerializedReference] private Entrance goToEntrance;

    /// <summary>
    /// Set during the scan when an attraction was rejected only because its queue was full;
    /// onPlanFailed reads it to suppress the "no rides interest me" thought.
    /// </summary>
    private bool interestingAttractionsExistButQueuesAreFull;

    /// <summary>
    /// Parameterless form leaves goToAttraction unset, so setupPreconditions chooses one itself.
    /// </summary>
    public GoOnAttractionPlan()
    {
    }

    /// <summary>
    /// When the attraction is missing or canHeadFor rejects it, no field is set here, and
    /// setupPreconditions falls back to the random search as if no attraction had been given.
    /// </summary>
    public GoOnAttractionPlan(Person person, Attraction attraction, bool ignoreInterest = false, bool ignoreDistance = false)
    {
        if (SerializedMonoBehaviour.exists(attraction) && 
            (person as Guest).canHeadFor(attraction, out _, out var queue, out _, ignoreInterest, ignoreDistance))
        {
            this.goToAttraction = attraction;
            this.goToEntrance = queue.getStationController().getEntrance();
            // The walk target is the queue's center, not the attraction itself.
            this.target = queue.centerPosition;
        }
    }

    protected override void setupPreconditions()
    {
        // Skips the search when the constructor already fixed an attraction.
        if (!SerializedMonoBehaviour.exists(goToAttraction))
        {
            Guest guest = person as Guest;

            float[] randomChances = new float[attractionsToConsider];

            Attraction[] chanceAttractions = new Attraction[attractionsToConsider];
            Queue[] chanceQueues = new Queue[attractionsToConsider];

            float availableRandomChance = 0;
            int foundAttractions = 0;

            // Starting at a random index and stepping by the value from
            // getRandomListTraversalPrime with wraparound spreads the scan, so candidates aren't
            // always taken from the start of the list.
            IList<Attraction> attractions = GameController.Instance.park.getAttractions();

            //go through all attractions and collect a few that fit our liking, are reachable, and would generally
            //interest the guest (e.g. based on intensity, preferred minimum and maximum...)
            int i = RandomGenerator.Instance().Range(0, attractions.Count);
            int randomTraversalPrime = Utility.getRandomListTraversalPrime();
            // With no attractions the loop body never runs, nothing is found, and the plan fails
            // below.
            for (int j = 0; j < attractions.Count; j++)
            {
                //increase i, but loop back to the start if needed for modulo.
                i = (i + randomTraversalPrime) % attractions.Count;

                var attraction = attractions[i];

                if (guest.canHeadFor(attraction, out float chance, out Queue queue, out var isQueueFull))
                {
                    // Each accepted candidate overwrites the choice, so with exactly one candidate
                    // it stays chosen and the weighted pick below is skipped.
                    target = queue.centerPosition;
                    goToAttraction = attraction;
                    goToEntrance = queue.getStationController().getEntrance();

                    randomChances[foundAttractions] = chance;
                    chanceAttractions[foundAttractions] = attraction;
                    chanceQueues[foundAttractions] = queue;

                    availableRandomChance += chance;

                    ++foundAttractions;
                    
                    // Stop early once three candidates are held; later attractions in the scan are
                    // not looked at.
                    if (foundAttractions >= attractionsToConsider)
                    {
                        break;
                    }
                }
                else if (isQueueFull)
                {
                    //if the queue is full, but attraction was otherwise interesting, make a note of it,
                    //as we might want to mention it to visitors later
                    interestingAttractionsExistButQueuesAreFull = true;
                }
            }

            // Roulette pick weighted by each chance, e.g. chances 2, 1, 3 give a total of 6; a
            // drawn 2.5 passes 2, stops at 3 and picks the second candidate. If no sum reaches the
            // drawn value, the last candidate from the scan stays chosen.
            if (foundAttractions > 1)
            {
                //choose randomly among found attractions, based on what would have interested them
                float randomValue = RandomGenerator.Instance().Range(0f, availableRandomChance);

                float accumulatedChance = 0f;
                for (int k = 0; k < foundAttractions; ++k)
                {
                    accumulatedChance += randomChances[k];
                    if (accumulatedChance >= randomValue)
                    {
                        goToAttraction = chanceAttractions[k];
                        goToEntrance = chanceQueues[k].getStationController().getEntrance();
                        target = chanceQueues[k].centerPosition;
                        break;
                    }
                }
            }
        }

        // Covers both a failed search and a constructor attraction that has since disappeared.
        if (!SerializedMonoBehaviour.exists(goToAttraction))
        {
            onPlanFailed();
            return;
        }

        string s = I18N.GetString("I want to go on {0}!", goToAttraction.getCustomizedColorizedName());
        // The group text keeps the plain wording even when the guest's own thought below becomes
        // the "again" version.
        string groupText = s;
        person.getPreviousVisitsInfo(goToAttraction, out int visitsTotal, out int visitsThisPark);

        // A visit counted in any park, not only this one, switches to the "again" wording.
        if (visitsTotal > 0)
        {
            s = I18N.GetString("I want to go on {0} again!", goToAttraction.getCustomizedColorizedName());
        }

        var thought = new Thought(s, Thought.Emotion.INFO, goToAttraction);
        thought.groupText = groupText;

        person.think(thought);
    }

    public override void Initialize(Person person)
    {
        // The base call runs setupPreconditions, the path setup and the first action; a failure in
        // any of them sets failed, and then the guest is not registered.
        base.Initialize(person);

        if (failed)
        {
            return;
        }

        if (SerializedMonoBehaviour.exists(goToEntrance))
        {
            // Pairs with removeGuestHeadingForEntrance in onChangeAwayFromThisPlan.
            goToEntrance.addGuestHeadingForEntrance(person as Guest);
        }
    }

    protected override void onPlanFailed()
    {
        // The base call marks the plan failed, clears it from the person and switches them to
        // roaming before the cooldown and thought are added.
        base.onPlanFailed();

        // This general cooldown is set on every failure, including the queue-full case that
        // returns just below.
        person.setCooldownOn(Person.Cooldown.COOLDOWN_GO_ON_ATTRACTION, 120);

        // Set by GoToPlan when the queue filled up on arrival; the guest turns around without
        // complaining.
        if (currentlyNotPossible)
        {
            return;
        }

        if (!SerializedMonoBehaviour.exists(goToAttraction))
        {
            //none of the considered attractions made sense to this guest
            float avgIntensityPreference = person.getMinIntensity() + (person.getMaxIntensity() - person.getMinIntensity()) / 2f;

            if (!interestingAttractionsExistButQueuesAreFull)
            {
                //only display a thought if there were actually attractions we considered, but none of them
                //seemed good enough
                string s;
                // Uses the midpoint of the guest's intensity range, e.g. min 0.5 and max 0.9 give
                // 0.7, which is above 0.6 and picks the high-intensity text.
                if (avgIntensityPreference > 0.6f)
                {
                    s = I18N.GetString("There are no high-intensity rides around here that interest me...");
                }
                else if (avgIntensityPreference > 0.4f)
                {
                    s = I18N.GetString("There are no medium-intensity rides around here that interest me...");
                }
                else
                {
                    s = I18N.GetString("There are no low-intensity rides around here that interest me...");
                }

                person.think(new Thought(s, Thought.Emotion.NEUTRAL, GameController.Instance.park));
            }
        }
        else
        {
            // Reached when an attraction was chosen but the plan still failed, e.g. when GoToPlan
            // found no path to it.
            person.think(new Thought(GlobalStrings.getCantReachString(goToAttraction.getCustomizedColorizedName()),
                                     Thought.Emotion.NEUTRAL,
                                     goToAttraction));
            // Blocks this one attraction for 300, longer than the general 120 set above.
            person.setCooldownOn(goToAttraction, 300);
        }
    }

    protected override void onReachedFinalDestination()
    {
        base.onReachedFinalDestination();

        // After arriving, the guest waits this cooldown before another attraction plan is started.
        person.setCooldownOn(Person.Cooldown.COOLDOWN_GO_ON_ATTRACTION, 180);
    }

    public override void onChangeAwayFromThisPlan()
    {
        base.onChangeAwayFromThisPlan();

        // Undoes the registration made in Initialize so the entrance no longer counts this guest.
        if (SerializedMonoBehaviour.exists(goToEntrance))
        {
            goToEntrance.removeGuestHeadingForEntrance(person as Guest);
        }
    }

    public override string getDescription()
    {
        // Unity's implicit bool check, so a destroyed attraction falls back to the generic
        // description.
        if (goToAttraction)
        {
            return I18N.GetString("Heading for {0}", goToAttraction.getCustomizedColorizedName());
        }

        return base.getDescription();
    }

    public override string ToString()
    {
        return base.ToString() + " (" + goToAttraction?.objectID + " / " + goToEntrance?.objectID + ")";
    }
}
