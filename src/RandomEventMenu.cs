/*
 * Lists the park's random events twice: first as buttons that trigger each event, labelled with
 * its debug name and trigger chance, then as buttons that end it.
 */
using UnityEngine;

class RandomEventMenu : DebugWindow
{
    public override string getName()
    {
        return "Random events";
    }

    protected override void drawUI()
    {
        foreach (IRandomEvent randomEvent in gameController.park.randomEventManager.getRandomEvents())
        {
            // The chance is formatted with two digits only when canTrigger is true, and shown as
            // "-" otherwise; the button triggers the event in either case.
            if (GUILayout.Button(randomEvent.getDebugName() + " | " + (randomEvent.canTrigger() ? TextUtility.formatNumber(randomEvent.triggerChance(), 2) : "-")))
            {
                GameController.Instance.park.randomEventManager.trigger(randomEvent);
            }
        }

        GUILayout.Space(20);

        foreach (IRandomEvent randomEvent in gameController.park.randomEventManager.getRandomEvents())
        {
            if (GUILayout.Button("Stop " + randomEvent.getDebugName()))
            {
                GameController.Instance.park.randomEventManager.end(randomEvent);
            }
        }
    }
}
