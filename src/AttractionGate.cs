/*
 * Implements a ride gate that counts how many callers hold it open. Each open() adds one to the
 * count, but only the first plays the open sound and animation, stamps the open time and raises
 * OnOpenOrClose(true). close() subtracts one, and only the call that drops the count from one to
 * zero plays the close effects. openWhileGuestsAreLeaving opens the gate once and starts a
 * coroutine that checks the station until guests are out, then closes it.
 */
using System.Collections;
using UnityEngine;

public class AttractionGate : MonoBehaviour
{
    public delegate void OnOpenOrCloseHandler(bool open);
    
    private Animator animator;
    /// <summary>
    /// Counts outstanding open() calls; the gate counts as opened while this is above zero.
    /// </summary>
    private int openCount = 0;
    private float lastOpenedTime = 0.0f;
    private Coroutine waitForLeavingGuestsCoroutine;
    
    public event OnOpenOrCloseHandler OnOpenOrClose;
    
    public bool opened => openCount > 0;
    
    protected void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public float getHasBeenOpenForTime()
    {
        return Time.time - lastOpenedTime;
    }
    
    public void open()
    {
        if (!opened)
        {
            ScriptableSingleton<SoundAssetManager>.Instance.rideGateOpen.playFlat(transform);
            animator.Play("Open");
            OnOpenOrClose?.Invoke(true);
            lastOpenedTime = Time.time;
        }
        openCount++;   
    }

    public void openWhileGuestsAreLeaving(StationController stationController)
    {
        // While a wait is already running, further calls are ignored, so a single coroutine holds
        // at most one count.
        if (waitForLeavingGuestsCoroutine != null) return;
        if (stationController.guestsAreOut()) return;
        
        open();

        waitForLeavingGuestsCoroutine = StartCoroutine(closeIfGuestsAreOutCoroutine(stationController));
    }

    public IEnumerator closeIfGuestsAreOutCoroutine(StationController stationController,float pollingTime = 0.5f)
    {
        while (!stationController.guestsAreOut())
        {
            yield return new WaitForSeconds(pollingTime);
        }

        // Cleared before close() so that a later call to openWhileGuestsAreLeaving can start a new
        // wait.
        waitForLeavingGuestsCoroutine = null;
        close();
    }

    public void close()
    {
        // If the gate has been open for more than 60 seconds, the count collapses to one, so this
        // close shuts it even if other open() calls were never matched. For example, a count of 3
        // after 61 seconds becomes 1 and then closes.
        if (opened && getHasBeenOpenForTime() > 60.0f)
        {
            openCount = 1;
        }   
        
        if (openCount == 1)
        {
            ScriptableSingleton<SoundAssetManager>.Instance.rideGateClose.playFlat(transform);

            animator.Play("Close");
            OnOpenOrClose?.Invoke(false);
        }

        if (openCount > 0)
        {
            openCount--;
        }
    }
}
