/*
 * Plots one per-run statistic of a tracked ride against time, drawing the current run over a grey
 * copy of the previous run. Each nested RideGraph subclass decides which value a data point
 * yields, how tooltips read, how the y-axis scales and which in-world stat visualizer is shown
 * while it is selected. setObject builds the graph list and dropdown, onShow creates the two
 * series once and enables a graph, Update appends new samples every frame, and updateGraph
 * recomputes bounds and x-axis labels. When the ride starts a new tracking run, the current series
 * becomes the previous one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
    public class TrackedRideGraphsPanel : ObjectInfoTab<Attraction> {
        /// <summary>
        /// One kind of plotted statistic; it keeps the owning panel so it can reach the panel's
        /// axis, bounds and visualizer fields directly.
        /// </summary>
        private abstract class RideGraph {
            protected TrackedRideGraphsPanel graphPanel;

            public RideGraph(TrackedRideGraphsPanel graphPanel) {
                this.graphPanel = graphPanel;
            }

            public virtual string getTooltipLabel(WMG_Series series, WMG_Node node) {
                return series.getNodeValue(node).y.ToString();
            }

            /// <summary>
            /// Resets the y-axis to 0..1 and lets it grow and shrink with the data; subclasses call
            /// this first and may then switch the auto-scaling off.
            /// </summary>
            public virtual void onEnable() {
                graphPanel.graph.yAxis.AxisMinValue = 0;
                graphPanel.graph.yAxis.AxisMaxValue = 1;
                graphPanel.graph.yAxis.MaxAutoGrow = true;
                graphPanel.graph.yAxis.MinAutoGrow = true;
                graphPanel.graph.yAxis.MaxAutoShrink = true;
                graphPanel.graph.yAxis.MinAutoShrink = true;
            }

            /// <summary>
            /// Called at the end of every updateGraph, after minY and maxY hold the bounds of the
            /// visible points.
            /// </summary>
            public virtual void onGraphUpdate() { }

            /// <summary>
            /// Returns the y value plotted at dataPoint.time for this graph kind.
            /// </summary>
            public abstract float getGraphData(TrackedRide.DataPoint dataPoint);

            public abstract string getGraphName();

            /// <summary>
            /// Destroys the visualizer made for the previous graph before asking the ride for the
            /// new one, so switching graphs replaces it instead of stacking another.
            /// </summary>
            protected void enableStatVisualizer<T>() where T : TrackedRideStatVisualizer {
                if (graphPanel.activeStatVisualizer != null) {
                    Destroy(graphPanel.activeStatVisualizer.gameObject);
                }

                graphPanel.activeStatVisualizer = graphPanel.trackedRide.enableStatVisualizer<T>();
            }
        }

        /// <summary>
        /// Graphs whose y-axis is not auto-scaled but set by onGraphUpdate to a range centred on
        /// zero.
        /// </summary>
        private abstract class GForceRideGraph : RideGraph {
            public GForceRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel) { }

            public override string getTooltipLabel(WMG_Series series, WMG_Node node) {
                return TextUtility.formatGs(series.getNodeValue(node).y);
            }

            /// <summary>
            /// Auto-grow and auto-shrink are turned off so only onGraphUpdate sets the axis range.
            /// </summary>
            public override void onEnable() {
                base.onEnable();
                graphPanel.graph.yAxis.MaxAutoGrow = false;
                graphPanel.graph.yAxis.MinAutoGrow = false;
                graphPanel.graph.yAxis.MaxAutoShrink = false;
                graphPanel.graph.yAxis.MinAutoShrink = false;
            }

            public override void onGraphUpdate() {
                // Uses the larger magnitude so zero sits in the middle: minY -1.5 and maxY 4 give
                // an axis of -4..4. updateGraph starts minY at 0 and maxY at 1, so the range is at
                // least -1..1.
                var absoluteMax = Mathf.Max(Mathf.Abs(graphPanel.minY), Mathf.Abs(graphPanel.maxY));
                graphPanel.graph.yAxis.AxisMinValue = -absoluteMax;
                graphPanel.graph.yAxis.AxisMaxValue = absoluteMax;
            }
        }

        private class VerticalGRideGraph : GForceRideGraph {
            public VerticalGRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel) { }

            public override void onEnable() {
                base.onEnable();
                enableStatVisualizer<VisualizeVerticalGs>();
            }

            public override float getGraphData(TrackedRide.DataPoint dataPoint) {
                return dataPoint.vertG;
            }

            public override string getGraphName() {
                return I18N.GetString("Vertical G-Forces");
            }
        }

        /// <summary>
        /// Added by setObject only when the ride tracks lateral G.
        /// </summary>
        private class LateralGRideGraph : GForceRideGraph {
            public LateralGRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel) { }

            public override void onEnable() {
                base.onEnable();
                enableStatVisualizer<VisualizeLateralGs>();
            }

            public override float getGraphData(TrackedRide.DataPoint dataPoint) {
                return dataPoint.latG;
            }

            public override string getGraphName() {
                return I18N.GetString("Lateral G-Forces");
            }
        }

        private class LongitudinalGRideGraph : GForceRideGraph {
            public LongitudinalGRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel) { }

            public override void onEnable() {
                base.onEnable();
                enableStatVisualizer<VisualizeLongitudinalGs>();
            }

            public override float getGraphData(TrackedRide.DataPoint dataPoint) {
                return dataPoint.longG;
            }

            public override string getGraphName() {
                return I18N.GetString("Longitudinal G-Forces");
            }
        }

        /// <summary>
        /// Plots velocity already converted to display units; the tooltip converts the plotted
        /// value back before formatting, so formatVelocity receives the ride's own unit.
        /// </summary>
        private class VelocityRideGraph : RideGraph {
            public VelocityRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel) { }

            public override void onEnable() {
                base.onEnable();
                enableStatVisualizer<VisualizeVelocity>();
            }

            public override string getTooltipLabel(WMG_Series series, WMG_Node node) {
                return TextUtility.formatVelocity(TextUtility.convertFromDisplayVelocity(series.getNodeValue(node).y));
            }

            public override float getGraphData(TrackedRide.DataPoint dataPoint) {
                return TextUtility.convertToDisplayVelocity(dataPoint.velocity);
            }

            public override string getGraphName() {
                return I18N.GetString("Velocity");
            }
        }

        /// <summary>
        /// Plots the cumulative air time; the tooltip rounds to whole seconds and shows mm:ss, e.g.
        /// 75.4 becomes 75 and then "01:15".
        /// </summary>
        private class AirtimeRideGraph : RideGraph {
            public AirtimeRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel) { }

            public override void onEnable() {
                base.onEnable();
                enableStatVisualizer<VisualizeAirtime>();
            }

            public override string getTooltipLabel(WMG_Series series, WMG_Node node) {
                return formatTime(Mathf.RoundToInt(series.getNodeValue(node).y));
            }

            public override float getGraphData(TrackedRide.DataPoint dataPoint) {
                return dataPoint.sumAirtime;
            }

            public override string getGraphName() {
                return I18N.GetString("Air time");
            }
        }

        /// <summary>
        /// Inherits the zero-centred fixed axis of the G-force graphs. The score is plotted times
        /// 100 and the tooltip divides by 100 before formatPercentage, e.g. 0.42 is plotted as 42
        /// and shown from 0.42.
        /// </summary>
        private class DecoScoreRideGraph : GForceRideGraph {
            public DecoScoreRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel) { }

            public override void onEnable() {
                base.onEnable();
                enableStatVisualizer<VisualizeDecoScore>();
            }

            public override string getTooltipLabel(WMG_Series series, WMG_Node node) {
                return TextUtility.formatPercentage(series.getNodeValue(node).y / 100f, 0);
            }

            public override float getGraphData(TrackedRide.DataPoint dataPoint) {
                return dataPoint.trackSegment.decoResultScore * 100;
            }

            public override string getGraphName() {
                return I18N.GetString("Decoration Rating");
            }
        }

        [SerializeField] private WMG_Axis_Graph graph;

        [SerializeField] private TMP_Dropdown graphDropdown;
        /// <summary>
        /// Bounds of every visible point, rewritten on each updateGraph and read by
        /// GForceRideGraph.onGraphUpdate.
        /// </summary>
        private float maxX;
        private float maxY;
        private float minX;
        private float minY;

        /// <summary>
        /// Survives hide and show, so reopening the tab re-enables the last selected graph.
        /// </summary>
        private TrackedRideGraphsPanel.RideGraph activeRideGraph;
        /// <summary>
        /// Visualizer created by the active graph; destroyed when another graph is enabled or the
        /// tab hides.
        /// </summary>
        private TrackedRideStatVisualizer activeStatVisualizer;

        /// <summary>
        /// Created once in onShow. The current series' point count doubles as the index of the next
        /// ride sample Update has to plot.
        /// </summary>
        private WMG_Series currentRunSeries;
        private WMG_Series previousRunSeries;
        /// <summary>
        /// Same order as the dropdown options, so onSelectGraph can index it with the dropdown
        /// index.
        /// </summary>
        private List<RideGraph> rideGraphs = new List<RideGraph>();
        private TrackedRide trackedRide;

        /// <summary>
        /// Non-tracked attractions hide the tab entirely. Graphs and dropdown options are appended
        /// in matching order; without lateral G tracking every option after the first shifts up by
        /// one.
        /// </summary>
        public override void setObject(Attraction attraction) {
            base.setObject(attraction);
            trackedRide = attraction as TrackedRide;

            if (trackedRide == null) {
                gameObject.SetActive(false);
                return;
            }
            
            rideGraphs.Add(new VerticalGRideGraph(this));
            if (trackedRide.statsTrackLatG) {
                rideGraphs.Add(new LateralGRideGraph(this));
            }
            rideGraphs.Add(new LongitudinalGRideGraph(this));
            rideGraphs.Add(new AirtimeRideGraph(this));
            rideGraphs.Add(new VelocityRideGraph(this));
            rideGraphs.Add(new DecoScoreRideGraph(this));
            foreach (var rideGraph in rideGraphs) {
                graphDropdown.options.Add(new TMP_Dropdown.OptionData(rideGraph.getGraphName()));
            }

            graphDropdown.RefreshShownValue();
        }

        /// <summary>
        /// previousRunSeries doubles as a first-show flag: the graph is initialised, any existing
        /// series deleted from the end backwards, and then the previous-run and current-run series
        /// are added, in that order.
        /// </summary>
        protected override void onShow() {
            base.onShow();

            if (previousRunSeries == null) {
                graph.Init();
                for (var i = graph.lineSeries.Count - 1; i >= 0; i--) {
                    graph.deleteSeriesAt(i);
                }

                previousRunSeries = graph.addSeries();
                // Transparent points leave only the line visible; the previous run is drawn in
                // grey.
                previousRunSeries.pointColor = new Color(0, 0, 0, 0);
                previousRunSeries.lineColor = new Color(0.6f, 0.6f, 0.6f);

                currentRunSeries = graph.addSeries();
                currentRunSeries.pointColor = new Color(0, 0, 0, 0);
            }

            // On first show the first graph, vertical G, is selected.
            if (activeRideGraph == null) {
                enableGraph(rideGraphs[0]);
            }
            else {
                enableGraph(activeRideGraph);
            }

            // Paired with the unsubscription in onHide.
            trackedRide.OnNewStatsTrackingRunStarted += onNewTrackingRunStarted;
        }

        protected override void onHide() {
            base.onHide();
            if (activeStatVisualizer != null) {
                Destroy(activeStatVisualizer.gameObject);
            }
            trackedRide.OnNewStatsTrackingRunStarted -= onNewTrackingRunStarted;
        }

        /// <summary>
        /// Starts at the number of points already plotted, so each frame appends only ride samples
        /// not yet shown.
        /// </summary>
        private void Update() {
            //Update current run graph
            for (var i = currentRunSeries.pointValues.Count; i < trackedRide.statsDataPoints.Count; i++) {
                var dataPoint = trackedRide.statsDataPoints[i];
                currentRunSeries.pointValues.Add(
                    new Vector2(
                        dataPoint.time,
                        activeRideGraph.getGraphData(dataPoint)
                    )
                );
                // Consumes the previous run from the front: the first point is removed while the
                // second point is earlier than the new sample. With times 0, 0.3, 0.6 and a sample
                // at 0.5, 0 is removed and the loop stops at 0.3. At least one point always
                // remains.
                for (var j = previousRunSeries.pointValues.Count - 2; j >= 0; j--) {
                    if (previousRunSeries.pointValues[1].x >= dataPoint.time) {
                        break;
                    }

                    previousRunSeries.pointValues.RemoveAt(0);
                }
            }

            // Runs every frame, even when no sample was added.
            updateGraph();
        }

        /// <summary>
        /// Thins the previous run to points more than 0.25 s apart, always keeping the first: times
        /// 0, 0.1, 0.3, 0.5, 0.6 keep 0, 0.3 and 0.6. It reads activeRideGraph, so enableGraph sets
        /// that first.
        /// </summary>
        private void loadPreviousRunData() {
            previousRunSeries.pointValues.Clear();
            var lastTime = 0f;
            for (var i = 0; i < trackedRide.previousStatsDataPoints.Count; i++) {
                var dataPoint = trackedRide.previousStatsDataPoints[i];
                if (dataPoint.time - lastTime > 0.25f || i == 0) {
                    previousRunSeries.pointValues.Add(
                        new Vector2(
                            dataPoint.time,
                            activeRideGraph.getGraphData(dataPoint)
                        )
                    );
                    lastTime = dataPoint.time;
                }
            }
            updateGraph();
        }
        
        /// <summary>
        /// The finished run's points move to the grey series and the current series empties, so
        /// Update's index restarts at zero.
        /// </summary>
        private void onNewTrackingRunStarted(){
            previousRunSeries.pointValues.SetList(currentRunSeries.pointValues.list);
            currentRunSeries.pointValues.Clear();
        }

        /// <summary>
        /// Zero-padded minutes and seconds, e.g. 75 gives "01:15".
        /// </summary>
        private static string formatTime(int seconds) {
            return string.Format("{0:D2}:{1:D2}", seconds / 60, seconds % 60);
        }

        /// <summary>
        /// Bounds start at x 0..1 and y 0..1, so the result always covers those ranges, then widen
        /// to every point of each series whose GameObject is active.
        /// </summary>
        private void updateGraph() {
            maxX = 1;
            maxY = 1;
            minX = 0;
            minY = 0;
            for (var i = 0; i < graph.lineSeries.Count; i++) {
                if (!graph.lineSeries[i].activeInHierarchy) {
                    continue;
                }

                var series = graph.lineSeries[i].GetComponent<WMG_Series>();
                for (var j = 0; j < series.pointValues.Count; j++) {
                    if (series.pointValues[j].x > maxX) {
                        maxX = series.pointValues[j].x;
                    }
                    if (series.pointValues[j].y > maxY) {
                        maxY = series.pointValues[j].y;
                    }
                    if (series.pointValues[j].x < minX) {
                        minX = series.pointValues[j].x;
                    }
                    if (series.pointValues[j].y < minY) {
                        minY = series.pointValues[j].y;
                    }
                }
            }

            var lastMaxX = Mathf.RoundToInt(graph.xAxis.AxisMaxValue);
            // Rounds maxX to the nearest ten and adds ten: 43 gives 50, 47 gives 60.
            var newMaxX = Mathf.RoundToInt(maxX / 10f) * 10 + 10;
            graph.xAxis.AxisMaxValue = newMaxX;
            // Widens the layout by 10 per x-axis unit, so the graph grows horizontally as the run
            // lengthens.
            graph.GetComponent<LayoutElement>().preferredWidth = graph.xAxis.AxisMaxValue * 10;

            // Labels are only appended: one blank label for the origin, then one mm:ss label per
            // ten units between the old and new maximum. Going from 30 to 50 adds "00:40" and
            // "00:50".
            if (graph.xAxis.axisLabels.Count < 1) {
                graph.xAxis.axisLabels.Add("");
            }
            for (var i = lastMaxX / 10 + 1; i <= newMaxX / 10; i++) {
                var time = i * 10;
                graph.xAxis.axisLabels.Add(formatTime(time));
            }

            // One tick per ten units plus the origin, at least 2: a maximum of 50 gives 6 ticks,
            // one for each label.
            graph.xAxis.AxisNumTicks = Mathf.Max(2, Mathf.FloorToInt(graph.xAxis.AxisMaxValue / 10) + 1);

            // Lets the active graph adjust the y-axis from the freshly computed bounds.
            activeRideGraph.onGraphUpdate();

            //recalculate layout inside object info panel so it fits
            if (newMaxX != lastMaxX) {
                // A forced rebuild is only needed when the width changed.
                LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
            }
        }

        /// <summary>
        /// activeRideGraph must be set before onEnable and before the series are refilled. Clearing
        /// the current series makes Update re-plot every current-run sample with the new graph's
        /// values, and the previous run is reloaded the same way.
        /// </summary>
        private void enableGraph(RideGraph rideGraph) {
            activeRideGraph = rideGraph;
            rideGraph.onEnable();
            graph.theTooltip.tooltipLabeler = rideGraph.getTooltipLabel;
            currentRunSeries.pointValues.Clear();
            loadPreviousRunData();
        }

        /// <summary>
        /// Dropdown callback; the index follows the order of rideGraphs.
        /// </summary>
        public void onSelectGraph(int index) {
            enableGraph(rideGraphs[index]);
        }
    }
}
