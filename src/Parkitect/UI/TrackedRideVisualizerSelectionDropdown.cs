/*
 * Dropdown that chooses which statistic of a tracked ride is drawn by a stat visualizer.
 * setTrackedRide builds the ride's list of RideVisualization options and fills the dropdown with a
 * leading "none" entry followed by one entry per option in the same order, so dropdown index i
 * maps to rideVisualizations[i - 1]. onSelectedVisualizerChanged asks the chosen option to enable
 * its visualizer on the ride and keeps one visualizer object alive at a time by destroying the
 * previous one. Destroying this component also destroys the active visualizer.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class TrackedRideVisualizerSelectionDropdown : MonoBehaviour
    {
        /// <summary>
        /// Taken from the same GameObject in Awake, so this component must sit next to a
        /// TMP_Dropdown.
        /// </summary>
        private TMP_Dropdown dropdown;
        private TrackedRide trackedRide;
        /// <summary>
        /// The visualizer currently shown. This component destroys its GameObject when it is
        /// replaced, when "none" is selected, when a new ride is set, or when the dropdown is
        /// destroyed.
        /// </summary>
        private TrackedRideStatVisualizer activeStatVisualizer;
        private List<RideVisualization> rideVisualizations;

        /// <summary>
        /// One selectable statistic. Each subclass pairs a translated display name with a
        /// TrackedRide.enableStatVisualizer call for one visualizer type.
        /// </summary>
        private abstract class RideVisualization
        {
            protected TrackedRide trackedRide;

            /// <returns>Either the stat visualizer or null to retain visualizer</returns>
            public abstract TrackedRideStatVisualizer enableStatVisualizer();
            public abstract string getVisualizationName();

            public RideVisualization(TrackedRide trackedRide)
            {
                this.trackedRide = trackedRide;
            }
        }

        private class VerticalGRideVisualization : RideVisualization
        {
            public VerticalGRideVisualization(TrackedRide trackedRide) : base(trackedRide)
            {
            }

            public override TrackedRideStatVisualizer enableStatVisualizer()
            {
                return trackedRide.enableStatVisualizer<VisualizeVerticalGs>();
            }

            public override string getVisualizationName()
            {
                return I18N.GetString("Vertical G-Forces");
            }
        }

        private class LateralGRideVisualization : RideVisualization
        {
            public LateralGRideVisualization(TrackedRide trackedRide) : base(trackedRide)
            {
            }

            public override TrackedRideStatVisualizer enableStatVisualizer()
            {
                return trackedRide.enableStatVisualizer<VisualizeLateralGs>();
            }

            public override string getVisualizationName()
            {
                return I18N.GetString("Lateral G-Forces");
            }
        }

        private class LongitudinalGRideVisualization : RideVisualization
        {
            public LongitudinalGRideVisualization(TrackedRide trackedRide) : base(trackedRide)
            {
            }

            public override TrackedRideStatVisualizer enableStatVisualizer()
            {
                return trackedRide.enableStatVisualizer<VisualizeLongitudinalGs>();
            }

            public override string getVisualizationName()
            {
                return I18N.GetString("Longitudinal G-Forces");
            }
        }

        private class VelocityRideVisualization : RideVisualization
        {
            public VelocityRideVisualization(TrackedRide trackedRide) : base(trackedRide)
            {
            }

            public override TrackedRideStatVisualizer enableStatVisualizer()
            {
                return trackedRide.enableStatVisualizer<VisualizeVelocity>();
            }

            public override string getVisualizationName()
            {
                return I18N.GetString("Velocity");
            }
        }

        private class AirtimeRideVisualization : RideVisualization
        {
            public AirtimeRideVisualization(TrackedRide trackedRide) : base(trackedRide)
            {
            }

            public override TrackedRideStatVisualizer enableStatVisualizer()
            {
                return trackedRide.enableStatVisualizer<VisualizeAirtime>();
            }

            public override string getVisualizationName()
            {
                return I18N.GetString("Air time");
            }
        }

        private class DecoScoreRideVisualization : RideVisualization
        {
            public DecoScoreRideVisualization(TrackedRide trackedRide) : base(trackedRide)
            {
            }

            public override TrackedRideStatVisualizer enableStatVisualizer()
            {
                return trackedRide.enableStatVisualizer<VisualizeDecoScore>();
            }

            public override string getVisualizationName()
            {
                return I18N.GetString("Decoration Rating");
            }
        }

        private class BlocksRideVisualization : RideVisualization
        {
            public BlocksRideVisualization(TrackedRide trackedRide) : base(trackedRide)
            {
            }

            public override TrackedRideStatVisualizer enableStatVisualizer()
            {
                return trackedRide.enableStatVisualizer<VisualizeBlocks>();
            }

            public override string getVisualizationName()
            {
                return I18N.GetString("Blocks");
            }
        }

        private void Awake()
        {
            dropdown = GetComponent<TMP_Dropdown>();
        }

        private void OnDestroy()
        {
            if (activeStatVisualizer != null)
            {
                Destroy(activeStatVisualizer.gameObject);
            }
        }

        public void setTrackedRide(TrackedRide trackedRide)
        {
            this.trackedRide = trackedRide;

            if (activeStatVisualizer != null)
            {
                Destroy(activeStatVisualizer.gameObject);
            }

            // The option list is rebuilt for each ride because lateral G is offered only when the
            // ride tracks it.
            rideVisualizations = new List<RideVisualization>();

            rideVisualizations.Add(new VerticalGRideVisualization(trackedRide));
            // Because this entry is conditional, dropdown indices after vertical G differ between
            // rides. With lateral G, index 3 is longitudinal G; without it, index 2 is.
            if (trackedRide.statsTrackLatG)
                rideVisualizations.Add(new LateralGRideVisualization(trackedRide));
            rideVisualizations.Add(new LongitudinalGRideVisualization(trackedRide));
            rideVisualizations.Add(new AirtimeRideVisualization(trackedRide));
            rideVisualizations.Add(new VelocityRideVisualization(trackedRide));
            rideVisualizations.Add(new DecoScoreRideVisualization(trackedRide));
            rideVisualizations.Add(new BlocksRideVisualization(trackedRide));

            // Cleared first so that a second setTrackedRide does not append to the previous ride's
            // options.
            dropdown.ClearOptions();
            dropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("No visualization enabled")));
            foreach (RideVisualization rideVisualization in rideVisualizations)
            {
                dropdown.options.Add(new TMP_Dropdown.OptionData(rideVisualization.getVisualizationName()));

            }
            dropdown.RefreshShownValue();

            // Back to the "none" entry, which matches having destroyed the previous visualizer
            // above.
            dropdown.value = 0;
        }

        public void onSelectedVisualizerChanged(int index)
        {
            if (index > 0)   // 0 is No visualization, first visualizer is at 1
            {
                // Example: with lateral G listed, index 2 gives rideVisualizations[1], the lateral
                // G option.
                TrackedRideStatVisualizer visualizer = rideVisualizations[index - 1].enableStatVisualizer();
                if (visualizer == null)
                    return;   // retain visualizer!!

                // The old object is destroyed only after a new one exists, so one stat visualizer
                // object stays alive at a time.
                if (activeStatVisualizer != null)
                    Destroy(activeStatVisualizer.gameObject);

                activeStatVisualizer = visualizer;
            }
            else
            {
                // Index 0 removes the current visualizer without enabling another one.
                if (activeStatVisualizer != null)
                    Destroy(activeStatVisualizer.gameObject);
            }
        }
    }
}
