/*
 * Shows the park-wide mean of seven guest needs on status bars and refreshes them in a loop. The
 * seven average fields are the only state. recalculateAverages fills them, and updateValues and
 * updateArrowIndicators read them, so recalculation must come first. The coroutine recalculates,
 * updates the arrows, then eases the bars over about ten seconds of frames and waits ten more
 * seconds, so each cycle lasts about twenty seconds. OnEnable also recalculates and calls
 * updateValues with t=1, so the bars show the current averages right away instead of easing in
 * from their old values.
 */
using System.Collections;
using UnityEngine;

namespace Parkitect.UI
{
    public class AverageGuestStatsTab : MonoBehaviour
    {
        [SerializeField] private PersonStatusBar happinessStatusBar;

        [SerializeField] private PersonStatusBar tirednessStatusBar;

        [SerializeField] private PersonStatusBar hungerStatusBar;

        [SerializeField] private PersonStatusBar thirstStatusBar;

        [SerializeField] private PersonStatusBar toiletStatusBar;

        [SerializeField] private PersonStatusBar nauseaStatusBar;

        [SerializeField] private PersonStatusBar immersionStatusBar;

        private float averageHappiness;
        private float averageTiredness;
        private float averageHunger;
        private float averageThirst;
        private float averageToilet;
        private float averageNausea;
        private float averageImmersion;

        private void OnEnable()
        {
            // StartCoroutine runs the coroutine at once up to its first yield, so one
            // recalculation and a small first lerp step happen here, before the snap below.
            StartCoroutine(updateValues());
            recalculateAverages();
            updateValues(1f);
            updateArrowIndicators();
        }

        /// <summary>
        /// Loops while the coroutine runs; each pass takes one new snapshot of the guests and never
        /// recalculates during the easing phase.
        /// </summary>
        private IEnumerator updateValues()
        {
            while (true)
            {
                recalculateAverages();
                updateArrowIndicators();

                float t = 0;
                while (t < 1f)
                {
                    // Dividing deltaTime by 10 makes t reach 1 after about ten seconds whatever
                    // the frame rate; at 60 fps t grows by about 0.0017 per frame, so the loop
                    // takes roughly 600 frames.
                    t += Time.deltaTime / 10f;
                    // The same target is passed each frame with a rising t; how a bar blends
                    // toward it is up to PersonStatusBar.lerpValue.
                    updateValues(t);
                    yield return null;
                }

                yield return new WaitForSeconds(10);
            }
        }

        /// <summary>
        /// Sums each need over all guests and divides by the count. For example, two guests with
        /// happiness 0.2 and 0.8 give 0.5.
        /// </summary>
        private void recalculateAverages()
        {
            averageHappiness = 0;
            averageTiredness = 0;
            averageHunger = 0;
            averageThirst = 0;
            averageToilet = 0;
            averageNausea = 0;
            averageImmersion = 0;
            // The guests are counted in the loop instead of being asked for a count, so the
            // divisor always matches the number of values summed.
            var guestCount = 0;

            foreach (Guest guest in GameController.Instance.park.getGuests())
            {
                averageHappiness += guest.Happiness;
                averageTiredness += guest.Tiredness;
                averageHunger += guest.Hunger;
                averageThirst += guest.Thirst;
                averageToilet += guest.ToiletUrgency;
                averageNausea += guest.Nausea;
                averageImmersion += guest.Immersion;
                guestCount++;
            }

            // With no guests, a fixed 0.5 is used instead of dividing the zero sums by zero.
            if (guestCount > 0)
            {
                averageHappiness /= guestCount;
                averageTiredness /= guestCount;
                averageHunger /= guestCount;
                averageThirst /= guestCount;
                averageToilet /= guestCount;
                averageNausea /= guestCount;
                averageImmersion /= guestCount;
            }
            else
            {
                averageHappiness = 0.5f;
                averageTiredness = 0.5f;
                averageHunger = 0.5f;
                averageThirst = 0.5f;
                averageToilet = 0.5f;
                averageNausea = 0.5f;
                averageImmersion = 0.5f;
            }
        }

        /// <summary>
        /// t is passed unchanged to every bar, so all seven bars ease in step.
        /// </summary>
        private void updateValues(float t)
        {
            happinessStatusBar.lerpValue(averageHappiness, t);
            tirednessStatusBar.lerpValue(averageTiredness, t);
            hungerStatusBar.lerpValue(averageHunger, t);
            thirstStatusBar.lerpValue(averageThirst, t);
            toiletStatusBar.lerpValue(averageToilet, t);
            nauseaStatusBar.lerpValue(averageNausea, t);
            immersionStatusBar.lerpValue(averageImmersion, t);
        }

        /// <summary>
        /// Takes only the new average; any comparison with an earlier value is done by
        /// PersonStatusBar.
        /// </summary>
        private void updateArrowIndicators()
        {
            happinessStatusBar.updateArrowIndicator(averageHappiness);
            tirednessStatusBar.updateArrowIndicator(averageTiredness);
            hungerStatusBar.updateArrowIndicator(averageHunger);
            thirstStatusBar.updateArrowIndicator(averageThirst);
            toiletStatusBar.updateArrowIndicator(averageToilet);
            nauseaStatusBar.updateArrowIndicator(averageNausea);
            immersionStatusBar.updateArrowIndicator(averageImmersion);
        }
    }
}
