// Stand-in for the graph library: an axis graph of line or bar series. Each series keeps the points
// it is given, each axis its range and labels; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A list whose contents can be replaced at once.</summary>
public class WMG_List<T> : List<T>
{
    public List<T> list => this;

    public void SetList(IEnumerable<T> values)
    {
        var copy = new List<T>(values);
        Clear();
        AddRange(copy);
    }
}

public class WMG_Node : MonoBehaviour
{
    /// <summary>Index of the point this node stands for in its series.</summary>
    public int index;
}

public class WMG_Series : MonoBehaviour
{
    public enum comboTypes
    {
        line,
        bar
    }

    public string seriesName = "";
    public Color pointColor = Color.white;
    public Color lineColor = Color.white;
    public comboTypes comboType = comboTypes.line;
    public WMG_List<Vector2> pointValues = new WMG_List<Vector2>();

    public Vector2 getNodeValue(WMG_Node node)
    {
        return pointValues[node.index];
    }
}

public class WMG_Axis
{
    public WMG_List<string> axisLabels = new WMG_List<string>();
    public float AxisMinValue;
    public float AxisMaxValue = 1f;
    public int AxisNumTicks = 2;
    public int AxisTick;
    public string AxisTitleString = "";
    public bool MaxAutoGrow;
    public bool MinAutoGrow;
    public bool MaxAutoShrink;
    public bool MinAutoShrink;
}

public class WMG_Legend
{
    public float legendEntryHeight;
    public int legendEntryFontSize;
    public float legendEntryLinkSpacing;
    public float backgroundPadding;
    public bool oppositeSideLegend;
    public float offset;
    public bool hideLegend;
}

public class WMG_Graph_Tooltip
{
    public delegate string TooltipLabeler(WMG_Series series, WMG_Node node);

    public TooltipLabeler tooltipLabeler;
}

public class WMG_Axis_Graph : MonoBehaviour
{
    public string graphTitleString = "";
    public WMG_Axis xAxis = new WMG_Axis();
    public WMG_Axis yAxis = new WMG_Axis();
    public WMG_Legend legend = new WMG_Legend();
    public WMG_Graph_Tooltip theTooltip = new WMG_Graph_Tooltip();

    /// <summary>The game objects of the series, in the order they were added.</summary>
    public List<GameObject> lineSeries = new List<GameObject>();

    public void Init()
    {
    }

    public WMG_Series addSeries()
    {
        var go = new GameObject("Series" + lineSeries.Count);
        go.transform.SetParent(transform, false);
        lineSeries.Add(go);
        return go.AddComponent<WMG_Series>();
    }

    /// <summary>Removes the last series.</summary>
    public void deleteSeries()
    {
        if (lineSeries.Count > 0)
            deleteSeriesAt(lineSeries.Count - 1);
    }

    public void deleteSeriesAt(int index)
    {
        GameObject go = lineSeries[index];
        lineSeries.RemoveAt(index);
        Destroy(go);
    }

    /// <summary>
    /// Sets the y axis to span the points of the active series, from zero or below, with its ends
    /// rounded outwards to one significant step (e.g. 0 to 1234 gives 0 to 2000; -45 to 75 gives
    /// -50 to 80).
    /// </summary>
    public void updateYAxisMinMaxFinancial()
    {
        float min = 0f, max = 0f;
        foreach (GameObject go in lineSeries)
        {
            if (!go.activeInHierarchy)
                continue;
            foreach (Vector2 p in go.GetComponent<WMG_Series>().pointValues)
            {
                min = Mathf.Min(min, p.y);
                max = Mathf.Max(max, p.y);
            }
        }
        yAxis.AxisMinValue = -roundUp(-min);
        yAxis.AxisMaxValue = max == min ? min + 1f : roundUp(max);
    }

    static float roundUp(float value)
    {
        if (value <= 0f)
            return 0f;
        float step = Mathf.Pow(10f, Mathf.Floor(Mathf.Log10(value)));
        return Mathf.Ceil(value / step) * step;
    }
}
