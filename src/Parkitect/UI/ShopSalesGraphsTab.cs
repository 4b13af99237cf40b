/*
 * Plots monthly shop finances on a line graph, with one toggle per series: total profit and the
 * sales of each selected product. loadFinanceOptions runs from Start once the graph is
 * initialised, and only if setObject has already given a ProductShop. Each GraphToggle adds its
 * series to the graph when checked and removes it when unchecked. While the tab is shown, every
 * month change rebuilds the checked series so they include the new history entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ShopSalesGraphsTab : ObjectInfoTab<Shop>
	{
		[SerializeField]
		private WMG_Axis_Graph graph;
		[SerializeField]
		private Transform graphTypesParent;
		[SerializeField]
		private Toggle graphTypeToggleGO;
		[SerializeField]
		private RectTransform graphSpacerGO;
		[SerializeField]
		private TextMeshProUGUI graphLabelGO;
		[SerializeField]
		private Color[] lineColors;

		private ProductShop shop;

		/// <summary>
		/// Caps how many history entries load puts on the x axis, and fixes the axis to this many
		/// ticks.
		/// </summary>
		private const int rangeMonths = 12;

		private List<GraphToggle> activeGraphToggles = new List<GraphToggle>();

		private void Start()
		{
			this.graph.Init();
			// shop is null when the object is not a ProductShop, and then no toggles are created.
			if (this.shop != null)
			{
				this.loadFinanceOptions();
			}
		}

		public override void setObject(Shop shop)
		{
			base.setObject(shop);
			this.shop = (shop as ProductShop);
		}

		protected override void onShow()
		{
			base.onShow();
			EventManager.Instance.OnMonthChanged += this.refreshGraph;
		}

		protected override void onHide()
		{
			base.onHide();
			EventManager.Instance.OnMonthChanged -= this.refreshGraph;
		}

		private void refreshGraph()
		{
			// Unchecked toggles have no series to refresh; checked ones drop and re-add theirs to
			// pick up new data.
			foreach (GraphToggle graphToggle in this.activeGraphToggles)
			{
				if (graphToggle.toggle.isOn)
				{
					graphToggle.unload();
					graphToggle.load();
				}
			}
		}

		private void loadFinanceOptions()
		{
			// Total gets no colour index, so it is drawn in white, and it is the only series
			// checked at start.
			addGraphToggle(0, I18N.GetString("Total"), (ShopTransactionHistories.HistoryEntry transactionHistory) =>  transactionHistory.totalProfit).isOn=true;
			var productsDivider = Instantiate<RectTransform>(graphSpacerGO);
			productsDivider.SetParent(graphTypesParent, false);
			var productsTag = Instantiate<TextMeshProUGUI>(graphLabelGO);
			productsTag.text = I18N.GetString("Products");
			productsTag.transform.SetParent(graphTypesParent, false);
			int index = 0;
			foreach (Product product in this.shop.selectedProducts)
			{
				// The reference name is copied into a local each pass, so each lambda reads the
				// sales of its own product.
				string referenceName = product.getReferenceName();
				// The product's position in the selection chooses its line colour; products beyond
				// the colour array fall back to white.
				addGraphToggle(index+1, product.getName(), (ShopTransactionHistories.HistoryEntry transactionHistory) => transactionHistory.getSales(referenceName),index);
				index++;
			}
			this.graph.theTooltip.tooltipLabeler=tooltipLabelerMoney;
		}

		private Toggle addGraphToggle(int optionIndex,string label, GetGraphData getGraphData,int colorIndex=-1)
		{
			Toggle toggle = Instantiate<Toggle>(this.graphTypeToggleGO);
			toggle.isOn = false;
			TextMeshProUGUI toggleLabel = toggle.GetComponentInChildren<TextMeshProUGUI>();
			toggleLabel.text = label;
			// Also used as the series line colour, so the label matches its line.
			Color color=Color.white;
			if (colorIndex>=0 && colorIndex<this.lineColors.Length)
				color = this.lineColors[colorIndex];
			toggleLabel.color = color;

			var graphToggle = new GraphToggle(graph, toggle, shop, getGraphData,color);
			toggle.onValueChanged.AddListener(delegate (bool selected)
				{
					if (!selected)
					{
						graphToggle.unload();
					}
					else
					{
						graphToggle.load();
					}
				});
			toggle.transform.SetParent(this.graphTypesParent, false);
			this.activeGraphToggles.Add(graphToggle);
			return toggle;
		}

		private string tooltipLabelerMoney(WMG_Series series, WMG_Node node)
		{
			return TextUtility.formatMoney(series.getNodeValue(node).y);
		}
		delegate float GetGraphData(ShopTransactionHistories.HistoryEntry historyEntry);

		private class GraphToggle
		{
			public Toggle toggle { get; private set; }

			public GraphToggle(WMG_Axis_Graph graph, Toggle toggle, Shop shop, GetGraphData getGraphData, Color color)
			{
				this.graph = graph;
				this.toggle = toggle;
				this.shop = shop;
				this.getGraphData = getGraphData;
				this.color = color;
			}

			public void unload()
			{
				if (this.series != null)
				{
					// The series is found by its position in the graph's line list, because
					// deleteSeriesAt takes an index.
					int index = this.graph.lineSeries.IndexOf(series.gameObject);
					this.graph.deleteSeriesAt(index);
					this.graph.updateYAxisMinMaxFinancial();
					this.series = null;
				}
			}

			public void load()
			{
				this.series = this.graph.addSeries();
				// Points are fully transparent, so only the line is visible.
				this.series.pointColor = new Color(0f,0f,0f,0f);
				this.series.lineColor = this.color;
				List<Vector2> points = new List<Vector2>();
				// The x-axis labels are shared by all series, and each load rewrites them from the
				// history.
				this.graph.xAxis.axisLabels.Clear();
				ReadOnlyCollection<ShopTransactionHistories.HistoryEntry> transactionHistories = this.shop.getTransactionHistories();
				int pointIndex = 0;
				// Reads from Count-1-rangeMonths up to Count-2, leaving out the last entry. With
				// 20 entries, i runs 7..18, giving 12 points; with 5 entries, i runs 0..3, giving
				// 4 points.
				for (int i= Mathf.Max(0,transactionHistories.Count - 1 - ShopSalesGraphsTab.rangeMonths); i < transactionHistories.Count - 1; i++)
				{
					ShopTransactionHistories.HistoryEntry historyEntry = transactionHistories[i];
					float y = this.getGraphData(historyEntry);
					points.Add(new Vector2(pointIndex, y));
					this.graph.xAxis.axisLabels.Add(TextUtility.formatDateShort(historyEntry.month, historyEntry.year));
					pointIndex++;
				}
				this.series.pointValues.SetList(points);
				this.graph.xAxis.AxisMinValue = 0;
				// The axis always spans rangeMonths slots from 0 to 11, even when fewer points
				// exist.
				this.graph.xAxis.AxisMaxValue = ShopSalesGraphsTab.rangeMonths-1;
				this.graph.xAxis.AxisNumTicks = ShopSalesGraphsTab.rangeMonths;
				this.graph.updateYAxisMinMaxFinancial();
			}

			private Shop shop;
			private GetGraphData getGraphData;
			private Color color;

			private WMG_Axis_Graph graph;
			private WMG_Series series;
		}
	}
}
