/*
 * Draws a result as a single bar series on an axis graph, rebuilding its titles, bars and ten
 * x-axis labels whenever a new source is set. setSource marks the graph dirty and tries to redraw
 * at once. If the object is inactive, the pending redraw runs from OnEnable instead, and the
 * refresh flag stops the same result from being rebuilt twice.
 */
using UnityEngine;

namespace Parkitect.UI
{
	internal class GraphController : MonoBehaviour
	{
		private GraphResult result;
		[SerializeField]
		private WMG_Axis_Graph graph;

		private WMG_Series series;
		private bool refresh;

		public void setSource(GraphResult result)
		{
			this.result = result;
			refresh = true;
			refreshGraph();
		}

		private void OnEnable()
		{
			refreshGraph();
		}

		private void refreshGraph()
		{
			// An inactive graph keeps refresh set, so the rebuild happens on the next OnEnable.
			if (!isActiveAndEnabled) return;

			if (refresh && result != null)
			{
				if (series != null)
				{
					graph.deleteSeries();
					series = null;
				}

				graph.graphTitleString = result.getGraphTitle();
				graph.xAxis.AxisTitleString = result.getXAxisTitle();
				graph.yAxis.AxisTitleString = result.getYAxisTitle();

				series = graph.addSeries();
				series.comboType = WMG_Series.comboTypes.bar;
				series.pointValues.SetList(result.getResults());

				graph.xAxis.axisLabels.Clear();
				graph.xAxis.AxisTick = 10;
				for (var i = 0; i < 10; i++)
				{
					// Labels are requested for the values 0, 10, …, 90, one for each of the ten
					// ticks.
					graph.xAxis.axisLabels.Add(result.formatXAxisLabel(i * 10));
				}
				
				graph.updateYAxisMinMaxFinancial();
				refresh = false;
			}
		}
	}
}
