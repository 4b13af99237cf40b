/*
 * Draws a monthly revenue and expense line graph for one attraction. Start sets up the graph and
 * legend and loads data once. While the tab is shown, a month change rebuilds every series from
 * the attraction's transaction history, and the handler is removed again in onHide.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Parkitect.UI
{
	public class AttractionFinanceGraphsTab : ObjectInfoTab<Attraction>
	{
		[SerializeField]
		private WMG_Axis_Graph graph;
		
		[SerializeField]
		private Color revenueColor;
		[SerializeField]
		private Color expensesColor;
		
		/// <summary>
		/// Number of months plotted, which also sets the x-axis range and tick count.
		/// </summary>
		private int rangeMonths = 12;
		
		private void Start()
		{
			// init graph
			graph.Init();
			graph.legend.legendEntryHeight = 10f;
			graph.legend.legendEntryFontSize = 10;
			graph.legend.legendEntryLinkSpacing = 5f;
			graph.legend.backgroundPadding = 4f;
			graph.legend.oppositeSideLegend = true;
			graph.legend.offset = 10f;
			graph.legend.hideLegend = false;

			// fill graph with data
			loadGraphData();
		}

		protected override void onShow()
		{
			base.onShow();
			// Subscribed on show and removed on hide, so a hidden tab does not rebuild its graph
			// each month.
			EventManager.Instance.OnMonthChanged += loadGraphData;
		}

		protected override void onHide()
		{
			base.onHide();
			EventManager.Instance.OnMonthChanged -= loadGraphData;
		}
		
		private string tooltipLabelerMoney(WMG_Series series, WMG_Node node)
		{
			return TextUtility.formatMoney(series.getNodeValue(node).y);
		}

		private void loadGraphData()
		{
			// Deletes series from the last index down, so removing one does not shift the indices
			// still to be deleted.
			for (var i = graph.lineSeries.Count - 1; i >= 0; i--)
			{
				graph.deleteSeriesAt(i);
			}

			var incomeLineSeries = graph.addSeries();
			var revenueLineSeries = graph.addSeries();

			revenueLineSeries.seriesName = I18N.GetString("Revenue");
			incomeLineSeries.seriesName = I18N.GetString("Expenses");

			// Fully transparent point colour, so each series is drawn as a bare line.
			incomeLineSeries.pointColor = new Color(0f, 0f, 0f, 0f);
			incomeLineSeries.lineColor = expensesColor;

			revenueLineSeries.pointColor = new Color(0f, 0f, 0f, 0f);
			revenueLineSeries.lineColor = revenueColor;

			var incomeValues = new List<Vector2>();
			var revenueValues = new List<Vector2>();

			graph.xAxis.axisLabels.Clear();
			ReadOnlyCollection<AttractionTransactionHistories.HistoryEntry> transactionHistories = getObject().getTransactionHistories();
			int valueCount = 0;

			// Stops before the last history entry and plots at most rangeMonths entries. For
			// example, 20 entries give i = 7..18 (12 points); 5 entries give i = 0..3; an empty
			// history plots nothing.
			for (int i = Mathf.Max(0, transactionHistories.Count-1-rangeMonths); i < transactionHistories.Count-1; i++)
			{
				var transaction = transactionHistories[i];
				incomeValues.Add(new Vector2(valueCount, (float)transaction.totalRevenue));
				// Expenses are negated so that they plot below zero.
				revenueValues.Add(new Vector2(valueCount, (float)(-1 * transaction.totalExpenses)));

				graph.xAxis.axisLabels.Add(TextUtility.formatDateShort(transaction.month, transaction.year));
				valueCount++;
			}

			// The series named "Expenses" receives the negated expense values and the "Revenue"
			// series receives the revenue values, so each name matches its data and colour.
			incomeLineSeries.pointValues.SetList(revenueValues);
			revenueLineSeries.pointValues.SetList(incomeValues);

			graph.xAxis.AxisMinValue = 0;
			// The axis always spans rangeMonths slots, 0 to 11, even when fewer months were
			// plotted.
			graph.xAxis.AxisMaxValue = rangeMonths-1;
			graph.xAxis.AxisNumTicks = rangeMonths;
			
			graph.theTooltip.tooltipLabeler = tooltipLabelerMoney;
			
			graph.updateYAxisMinMaxFinancial();
		}
	}
}
