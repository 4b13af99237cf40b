/*
 * Shows a line graph of up to twelve concluded months of park history, with one toggle per data
 * series, grouped into three categories picked from a dropdown: finances, park rating and
 * population. Each toggle wraps a GraphToggle that pulls one float per month through a
 * GetGraphData delegate and adds or removes its own series on the shared graph. Changing category
 * clears the graph and the toggle panel, then rebuilds the toggles for the new category and
 * switches the tooltip formatter. On each month change, every visible line is rebuilt so the
 * newest concluded month appears.
 */
using System;
using System.Collections.Generic;
using I18NTranslations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Parkitect.UI
{
    public class FinanceGraphsTab : MonoBehaviour
    {
        /// <summary>
        /// Shared by every GraphToggle; each visible toggle owns one series on it, and the y range
        /// is recomputed after every add or remove.
        /// </summary>
        [SerializeField] private WMG_Axis_Graph graph;
        [SerializeField] private Transform graphTypesParent;
        [SerializeField] private Toggle graphTypeToggleGO;
        [SerializeField] private RectTransform graphSpacerGO;
        [SerializeField] private TextMeshProUGUI graphLabelGO;
        [SerializeField] private TMP_Dropdown graphCategoryDropdown;
        
        /// <summary>
        /// Holds the toggles of the current category only; refreshGraph walks it, and
        /// onGraphCategoryChanged empties it before building the next set.
        /// </summary>
        private List<GraphToggle> activeGraphToggles = new List<GraphToggle>();

        /// <summary>
        /// Indexed by a toggle's colorIndex; an index outside this array gives a white line and
        /// label.
        /// </summary>
        [SerializeField] private Color[] lineColors;
        /// <summary>
        /// Number of concluded months plotted, and also the fixed count of x-axis ticks, so the
        /// axis spans 0 to 11 even when fewer months exist.
        /// </summary>
        private const int rangeMonths = 12;

        private void Start()
        {
            // The graph must be initialised before loadFinanceOptions, because that call switches
            // the Balance toggle on, and switching it on adds a series right away.
            graph.Init();

            // The order of these options gives the indices 0, 1 and 2 that onGraphCategoryChanged
            // switches on, so the two must stay in step.
            graphCategoryDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Finances")));
            graphCategoryDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Park Rating")));
            graphCategoryDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Population")));
            graphCategoryDropdown.RefreshShownValue();

            loadFinanceOptions();
        }

        protected void OnEnable()
        {
            EventManager.Instance.OnMonthChanged += refreshGraph;
        }

        protected void OnDisable()
        {
            EventManager.Instance.OnMonthChanged -= refreshGraph;
        }
        
        private void refreshGraph()
        {
            foreach (GraphToggle gt in activeGraphToggles)
            {
                // Hidden lines own no series and are skipped; unload comes first so the rebuilt
                // line replaces the old one instead of drawing a second copy.
                if (gt.toggle.isOn)
                {
                    gt.unload();
                    gt.load();
                }
            }
        }
            
        private void loadFinanceOptions()
        {
            // The toggle's listener is already attached, so setting isOn here fires it and draws
            // Balance by default; with no colorIndex, Balance is white.
            addGraphToggle(0, I18N.GetString("Balance"), (monthlyTransaction) => (float) monthlyTransaction.endOfMonthBalance).isOn = true;

            // The spacer and the "Profit" heading are children of graphTypesParent like the
            // toggles, so a category change destroys them along with the toggles.
            RectTransform spacer = Object.Instantiate(graphSpacerGO);
            spacer.SetParent(graphTypesParent, false);
            
            TextMeshProUGUI label = Object.Instantiate(graphLabelGO);
            label.text = I18N.GetString("Profit");
            label.transform.SetParent(graphTypesParent, false);

            int i = 0;
            foreach (MonthlyTransactions.Group g in Enum.GetValues(typeof(MonthlyTransactions.Group)))
            {
                // Each lambda captures its own copy of the group, so every toggle reads the profit
                // of the group it was created for.
                MonthlyTransactions.Group usedGroup = g;
                // colorIndex i gives the k-th transaction group lineColors[k], while Balance stays
                // white.
                addGraphToggle(i + 1, GameController.Instance.park.parkInfo.getTransactionGroupName(g), 
                        (monthlyTransaction) => monthlyTransaction.getProfit(usedGroup), colorIndex: i);
                i++;
            }

            graph.theTooltip.tooltipLabeler = tooltipLabelerMoney;
        }

        private void loadParkRatingOptions()
        {
            // Ratings are multiplied by 100 so the percent tooltip shows, for example, 0.75 as 75
            // followed by "%"; only Overall starts switched on.
            addGraphToggle(0, I18N.GetString("Overall"), (monthlyTransaction) => monthlyTransaction.endOfMonthRatingOverall * 100, colorIndex: 0).isOn = true;
            addGraphToggle(1, I18N.GetString("Happiness"), (monthlyTransaction) => monthlyTransaction.endOfMonthRatingHappiness * 100, colorIndex: 1);
            addGraphToggle(2, I18N.GetString("Tiredness"), (monthlyTransaction) => monthlyTransaction.endOfMonthRatingTiredness * 100, colorIndex: 2);
            addGraphToggle(3, I18N.GetString("Hunger"), (monthlyTransaction) => monthlyTransaction.endOfMonthRatingHunger * 100, colorIndex: 3);
            addGraphToggle(4, I18N.GetString("Thirst"), (monthlyTransaction) => monthlyTransaction.endOfMonthRatingThirst * 100, colorIndex: 4);
            addGraphToggle(5, I18N.GetString("Experiences"), (monthlyTransaction) => monthlyTransaction.endOfMonthRatingExperiences * 100, colorIndex: 5);
            addGraphToggle(6, I18N.GetString("Decoration"), (monthlyTransaction) => monthlyTransaction.endOfMonthRatingDecoration * 100, colorIndex: 6);
            addGraphToggle(7, I18N.GetString("Prices"), (monthlyTransaction) => monthlyTransaction.endOfMonthRatingPriceSatisfaction * 100, colorIndex: 7);
            addGraphToggle(8, I18N.GetString("Cleanliness"), (monthlyTransaction) => monthlyTransaction.endOfMonthRatingCleanliness * 100, colorIndex: 8);

            graph.theTooltip.tooltipLabeler = tooltipLabelerPercent;

        }
        
        private void loadPopulationOptions()
        {
            addGraphToggle(0, I18N.GetString("Population"), (monthlyTransaction) => monthlyTransaction.endOfMonthParkPopulation, colorIndex: 0).isOn = true;
            
            // The integer labeler rounds the y value, so a point at 152.6 reads as 153.
            graph.theTooltip.tooltipLabeler = tooltipLabelerInteger;
        }

        private Toggle addGraphToggle(int optionIndex, string label, GetGraphData getGraphData, int colorIndex = -1)
        {
            Toggle toggle = Object.Instantiate(graphTypeToggleGO);

            // Cleared before the listener is added below, so no series loads while the toggle is
            // being built, whatever state the prefab was in.
            toggle.isOn = false;
            TextMeshProUGUI toggleLabel = toggle.GetComponentInChildren<TextMeshProUGUI>();
            toggleLabel.text = label;

            //pick color by color index or keep default (white)
            Color c = Color.white;
            // A negative colorIndex, which is the default, or one past the end of lineColors keeps
            // white.
            if (colorIndex >= 0 && colorIndex < lineColors.Length)
            {
                c = lineColors[colorIndex]; 
            }
            toggleLabel.color = c;

            GraphToggle graphToggle = new GraphToggle(graph, toggle, getGraphData, c);
            // Turning the toggle on draws its line and turning it off removes it; the label colour
            // and the line colour come from the same value c.
            toggle.onValueChanged.AddListener((bool selected) =>
            {
                if (selected)
                {
                    graphToggle.load();
                }
                else
                {
                    graphToggle.unload();
                }
            });

            toggle.transform.SetParent(graphTypesParent, false);
            activeGraphToggles.Add(graphToggle);
            return toggle;
        }

        public void onGraphCategoryChanged(int categoryIndex)
        {
            // The old GraphToggle objects are dropped here, and their series are deleted just
            // below.
            activeGraphToggles.Clear();
            
            //unload all lines
            int numberOfSeries = graph.lineSeries.Count;
            // The count is read once beforehand, so deleteSeries is called exactly as many times
            // as there were series when the loop began.
            for (int i = 0; i < numberOfSeries; i++)
            {
                graph.deleteSeries();
            }

            //remove all graph toggles
            foreach (Transform t in graphTypesParent)
            {
                Destroy(t.gameObject);
            }

            // Any index other than 0, 1 or 2 leaves the graph and the panel empty.
            switch (categoryIndex)
            {
                case 0:
                    loadFinanceOptions();
                    break;
                case 1:
                    loadParkRatingOptions();
                    break;
                case 2:
                    loadPopulationOptions();
                    break;
            }
        }

        /// <summary>
        /// Tooltip formatters are assigned to graph.theTooltip.tooltipLabeler per category and
        /// format the hovered node's y value.
        /// </summary>
        private string tooltipLabelerMoney(WMG_Series series, WMG_Node node)
        {
            return TextUtility.formatMoney(series.getNodeValue(node).y);
        }

        private string tooltipLabelerPercent(WMG_Series series, WMG_Node node)
        {
            return TextUtility.formatNumber(series.getNodeValue(node).y, 2) + "%";
        }

        private string tooltipLabelerDefault(WMG_Series series, WMG_Node node)
        {
            return TextUtility.formatNumber(series.getNodeValue(node).y, 2);
        }

        private string tooltipLabelerInteger(WMG_Series series, WMG_Node node)
        {
            return TextUtility.formatNumber(Mathf.RoundToInt(series.getNodeValue(node).y));
        }

        /// <summary>
        /// Links one UI toggle to at most one graph series: load builds the series from the park's
        /// monthly history, and unload deletes it.
        /// </summary>
        private class GraphToggle
        {
            public Toggle toggle { get; private set; }
            private GetGraphData getGraphData;
            private Color color;
            
            private WMG_Axis_Graph graph;
            /// <summary>
            /// Null while the line is not drawn; unload relies on this to do nothing when nothing
            /// is loaded.
            /// </summary>
            WMG_Series series;

            public GraphToggle(WMG_Axis_Graph graph, Toggle toggle, GetGraphData getGraphData, Color color)
            {
                this.graph = graph;
                this.toggle = toggle;
                this.getGraphData = getGraphData;
                this.color = color;
            }

            public void unload()
            {
                if (series != null)
                {
                    // Series are found by their game object in lineSeries, so deleting this one
                    // leaves the other toggles' series untouched.
                    int index = graph.lineSeries.IndexOf(series.gameObject);
                    graph.deleteSeriesAt(index);
                    graph.updateYAxisMinMaxFinancial();
				    series = null;
                }
            }

            public void load()
            {
                series = graph.addSeries();
                // A fully transparent point colour leaves only the line visible.
                series.pointColor = new Color(0,0,0,0);
                series.lineColor = color;

                List<Vector2> points = new List<Vector2>();
                // The x labels are shared by all series, so every load rewrites them; they come
                // out the same because every series covers the same months.
                graph.xAxis.axisLabels.Clear();
                
                //the last month is not yet concluded - ignore it and show the months before it
                List<MonthlyTransactions> mt = GameController.Instance.park.parkInfo.getMonthlyTransactions();
                int graphIndex = 0;
                // The last, unfinished month is skipped. For example, with 20 entries i runs from
                // 7 to 18, giving 12 points at x 0 to 11; with 5 entries i runs from 0 to 3,
                // giving 4 points.
                for (int i = Mathf.Max(0, mt.Count - 1 - rangeMonths); i < mt.Count-1; i++)
                {
                    MonthlyTransactions monthlyTransaction = mt[i];
                    points.Add(new Vector2(graphIndex, getGraphData(monthlyTransaction)));
                    graph.xAxis.axisLabels.Add(TextUtility.formatDateShort(monthlyTransaction.month, monthlyTransaction.year));

                    graphIndex++;
                }

                series.pointValues.SetList(points);

                graph.xAxis.AxisMinValue = 0;
                // The axis is fixed at 12 slots whatever the number of points, so a short history
                // fills only the left part.
                graph.xAxis.AxisMaxValue = rangeMonths - 1;
                graph.xAxis.AxisNumTicks = rangeMonths;

                graph.updateYAxisMinMaxFinancial();
            }
        } 

        /// <summary>
        /// Maps one month's record to the y value plotted for it.
        /// </summary>
        private delegate float GetGraphData(MonthlyTransactions monthlyTransaction);
        

    }
}
