using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HappyBot : MonoBehaviour {
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private Transform butt;

    /// <summary>
    /// Temporary way to get passthrough ride vehicles to work in scenario editors. Teleports the happy bot
    /// to the seat and disables the animator after 3 update cycles (some time for the sitting animation to play).
    /// </summary>
    public void beTestRider(Seat seat)
    {
        transform.localRotation = Quaternion.identity;
        Vector3 localOffset = Vector3.zero;
        if (seat.sittingType != Seat.SittingType.STAND_NORMAL)
        {
            // Seated types move the bot so its butt lands on the seat origin, then raise it
            // slightly; standing types stay at the origin.
            localOffset = (-butt.transform.localPosition) + (transform.up * 0.04008f);
        }
        transform.localPosition = localOffset;

        // The animator has to be set before the coroutine runs, since the coroutine advances this
        // same animator.
        seat.setAnimatorValues( null, this.animator, false );

        this.StartCoroutine(skipSittingTransition());
    }

    private IEnumerator skipSittingTransition()
    {
        for (int i = 0; i < 3; i++)
        {
            // Each of the three updates moves the animator 100 seconds ahead, so the sitting
            // transition finishes before the animator is disabled.
            this.animator.Update(100);
            yield return null;
        }
        this.animator.enabled = false;
    }
}


public static class HappyBotSeatExtensions
{
    public static void addHappyBot(this Seat seat)
    {
        // At most one bot is added per seat.
        if (seat.transform.GetComponentInChildren<HappyBot>() == null)
        {
            GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.happyBot, seat.transform).beTestRider(seat);
        }
    }

    public static void removeHappyBot(this Seat seat)
    {
        // Every bot under the seat is removed, including any duplicates.
        HappyBot[] happyBots = seat.transform.GetComponentsInChildren<HappyBot>();
        foreach (HappyBot happyBot in happyBots)
        {
            GameObject.Destroy(happyBot.gameObject);
        }
    }
}
