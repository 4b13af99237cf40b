/*
 * Collects money popups placed in the world and shows them as one merged popup once a frame passes
 * with no new one; screen-space popups are shown at once. A lazily created instance is reached
 * through Instance. show sums the amounts, averages the positions, and uses the slow speed if any
 * label asked for it.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class MoneyLabelMerger : MonoBehaviour
{

    public struct MoneyLabel
    {
        
        public enum Speed
        {
            SLOW, FAST
        }

        
        public bool useWorldPosition;
        public Vector3 screenOffset;
        public Vector3 worldPosition;
        public Vector3 screenPosition;
        public float money;
        public Speed speed;
        
    }
    
    private static MoneyLabelMerger __instance;

    public static MoneyLabelMerger Instance
    {
        get
        {
            if (__instance == null)
            {
                __instance = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelMergerGO);
            }
            return __instance;
        }
    }

    private readonly List<MoneyLabel> labels = new List<MoneyLabel>();
    
    /// <summary>
    /// Set by each world-position AddLabel and reset every LateUpdate, so merging waits until a
    /// whole frame has no new label.
    /// </summary>
    private bool toShowLabels;

    public void AddLabel(MoneyLabel label)
    {
        if (!label.useWorldPosition)
        {
            showLabel(label);
            return;
        }
        
        labels.Add(label);
        
        toShowLabels = true;
    }
    
    public void LateUpdate()
    {
        if (!toShowLabels)
        {
            show();
        }
        toShowLabels = false;
    }
    
    void OnDestroy()
    {
        // Clearing the static lets the next Instance access create a fresh merger.
        __instance = null;
    }

    public void show()
    {
        if (labels.Count == 0)
            return;
        
        // Example: 10 at (0,0,0) and -4 at (2,0,0) merge into 6 at (1,0,0); screen offset and
        // screen position are not carried over.
        MoneyLabel mergerLabel = new MoneyLabel { money = 0, worldPosition = Vector3.zero, useWorldPosition = true, speed = MoneyLabel.Speed.FAST };
        for (int i = 0; i < labels.Count; i++)
        {
            mergerLabel.money += labels[i].money;
            mergerLabel.worldPosition += labels[i].worldPosition;
            if (labels[i].speed == MoneyLabel.Speed.SLOW)
                mergerLabel.speed = MoneyLabel.Speed.SLOW;
        }
        mergerLabel.worldPosition /= labels.Count;

        showLabel(mergerLabel);
        
        labels.Clear();
    }

    public void showLabel(MoneyLabel label)
    {
        if (GameController.Instance.isInScenarioEditor)
        {
            return;
        }

        var moneyLabel = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
        moneyLabel.label = label;

        if (label.speed == MoneyLabel.Speed.FAST)
        {
            moneyLabel.floatAwayFast();
        }
        else
        {
            moneyLabel.floatAwaySlow();
        }
    }
}
