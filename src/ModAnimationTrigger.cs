/*
 * Connects the effect system to an Animator. Starting or seeking an effect fires "TriggerStart"
 * with a fresh random value. It then runs a coroutine that waits out the rest of the entry's
 * duration, and on completion fires "TriggerEnd". The Animator and behaviour are fetched in Awake,
 * so the other methods rely on Awake having run. Linked effect boxes are kept in a list that is
 * created on first link and dropped when the last one is unlinked. Resizing follows
 * isDurationCustomizable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ModAnimationTrigger : MonoBehaviour, IEffect, ISeekableEffect, IResizableEffect
{
    private SerializedMonoBehaviour effectBehaviour;
    private Animator animator;
    private List<EffectBoxHandle> effectBoxHandles;

    public bool isDurationCustomizable = false;

    void Awake()
    {
        effectBehaviour = GetComponent<SerializedMonoBehaviour>();
        animator = GetComponent<Animator>();
    }

    public SerializedMonoBehaviour getEffectBehaviour()
    {
        return effectBehaviour;
    }

    /// <summary>
    /// Any time is accepted, since playEvent handles a seek past the end by not waiting at all.
    /// </summary>
    public bool canSeekTo(EffectEntry effectEntry, float time)
    {
        return true;
    }

    public EffectRunner.ExecutionHandle seekToAndExecute(EffectEntry effectEntry, float seekTime)
    {
        // Animator triggers stay set until consumed. Clearing a leftover TriggerEnd here keeps it
        // from ending the new run at once.
        animator.ResetTrigger("TriggerEnd");
        animator.SetTrigger("TriggerStart");
        // Gives the animator controller a new value between 0 and 1 on every start.
        animator.SetFloat("TriggerRandom", UnityEngine.Random.value);

        var handle = new EffectRunner.ExecutionHandle(this, playEvent(effectEntry, seekTime), true);
        handle.onComplete += onCompleteHandle;

        return handle;
    }

    public EffectRunner.ExecutionHandle execute(EffectEntry effectEntry)
    {
        // Executing is a seek to time 0, so the full entry duration is waited.
        return seekToAndExecute(effectEntry, 0);
    }

    void onCompleteHandle(EffectRunner.ExecutionHandle handle, bool successful)
    {
        // With a customizable duration the effect can end before the start was consumed. Resetting
        // TriggerStart keeps it from restarting the animation after the end.
        if (this.isDurationCustomizable)
            animator.ResetTrigger("TriggerStart");

        animator.SetTrigger("TriggerEnd");
    }

    public EffectBoxHandle linkEffectBox(EffectBox effectBox)
    {
        if (effectBoxHandles == null)
            effectBoxHandles = new List<EffectBoxHandle>();

        EffectBoxHandle handle = new EffectBoxHandle(effectBox);
        effectBoxHandles.Add(handle);
        return handle;
    }

    public void unlinkEffectBox(EffectBoxHandle effectBoxHandle)
    {
        if (effectBoxHandles == null)
            return;

        effectBoxHandles.Remove(effectBoxHandle);
        // Dropping the empty list restores the state before any link, and linkEffectBox recreates
        // it on demand.
        if (effectBoxHandles.Count == 0)
            effectBoxHandles = null;
    }

    System.Collections.IEnumerator playEvent(EffectEntry effectEntry, float seekTime)
    {
        // Example: duration 5 and seekTime 2 wait 3 seconds. A seekTime of 6 gives -1, so the
        // coroutine finishes immediately.
        float waitForSeconds = effectEntry.duration - seekTime;
        if ( waitForSeconds > 0)
        {
            yield return new WaitForSeconds(waitForSeconds);
        }
    }

    public AbstractEditorPanel createEditorPanel(EffectEntry effectEntry, UnityEngine.RectTransform parentRectTransform)
    {
        AnimationTriggerEffectEditorPanel panel = Instantiate<AnimationTriggerEffectEditorPanel>(ScriptableSingleton<UIAssetManager>.Instance.animationTriggerEffectEditorPanel, parentRectTransform);
        panel.setEffectEntry(effectEntry);

        return panel;
    }

    public void initializeOnFirstAssignment(EffectEntry effectEntry) { }

    public string getName(EffectEntry effectEntry)
    {
        return effectBehaviour.getName();
    }

    public Sprite getSprite(EffectEntry effectEntry)
    {
        return ScriptableSingleton<UIAssetManager>.Instance.effectIconGeneric;
    }

    public bool canResizeEffect(EffectEntry effectEntry)
    {
        return this.isDurationCustomizable;
    }

    public float clampDuration(EffectEntry effectEntry, float duration)
    {
        // Example: 0.05 becomes 0.1, while 3 stays 3; there is no upper bound.
        return UnityEngine.Mathf.Max(0.1f, duration);
    }
}
