/*
 * Keeps three play, pause and stop toggles, a coloured status background and a status label in
 * step with one EffectRunner. setEffectRunner binds to a runner and listens for its state changes.
 * The toggle handlers turn clicks back into setState calls with a UI sound. UI updates use
 * SetIsOnWithoutNotify so that refreshing the display never feeds back into those handlers.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class EffectTimelineStatusToggles : MonoBehaviour
    {
        [SerializeField] private Toggle playingToggle;
        [SerializeField] private Toggle pausedToggle;
        [SerializeField] private Toggle stoppedToggle;
        [SerializeField] private Image statusBackground;
        [SerializeField] private TextMeshProUGUI statusText;

        /// <summary>
        /// The runner currently bound. unbind does not clear it, so a destroyed component still
        /// holds the last runner.
        /// </summary>
        private EffectRunner effectRunner;

        public void setEffectRunner(EffectRunner effectRunner)
        {
            // Detaches from any earlier runner first, so switching runners never leaves two
            // subscriptions that both drive this UI.
            unbind();
            this.effectRunner = effectRunner;
            updateStateUI();
            // effectRunner must not be null, because updateStateUI above already reads its state.
            effectRunner.onStateChanged += onStateChanged;
        }

        private void OnDestroy()
        {
            unbind();
        }

        private void unbind()
        {
            if (effectRunner != null)
            {
                effectRunner.onStateChanged -= onStateChanged;
            }
        }

        private void onStateChanged(EffectRunner.State previousState, EffectRunner.State state)
        {
            updateStateUI();
        }

        private void updateStateUI()
        {
            // States other than these three leave the toggles, colour and text unchanged.
            switch (effectRunner.state)
            {
                case EffectRunner.State.PLAYING:
                    // SetIsOnWithoutNotify changes the toggle without raising its change event, so
                    // the onChange handlers below do not call setState again.
                    playingToggle.SetIsOnWithoutNotify(true);
                    pausedToggle.SetIsOnWithoutNotify(false);
                    stoppedToggle.SetIsOnWithoutNotify(false);
                    statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusGood;
                    statusText.text = I18N.GetParticularString("timeline", "Playing");
                    break;
                case EffectRunner.State.PAUSED:
                    pausedToggle.SetIsOnWithoutNotify(true);
                    playingToggle.SetIsOnWithoutNotify(false);
                    stoppedToggle.SetIsOnWithoutNotify(false);
                    statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusAttention;
                    statusText.text = I18N.GetParticularString("timeline", "Paused");
                    break;
                case EffectRunner.State.STOPPED:
                    stoppedToggle.SetIsOnWithoutNotify(true);
                    pausedToggle.SetIsOnWithoutNotify(false);
                    playingToggle.SetIsOnWithoutNotify(false);
                    statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;
                    statusText.text = I18N.GetParticularString("timeline", "Stopped");
                    break;
            }
        }

        public void onChangePlaying(bool playing)
        {
            // Only a toggle being turned on is handled; the matching off events from the group are
            // ignored.
            if (playing)
            {
                // Clicking Play while not playing starts playback. Clicking it again while already
                // playing pauses instead, so the button acts as a play/pause switch.
                if (effectRunner.state != EffectRunner.State.PLAYING)
                {
                    effectRunner.setState(EffectRunner.State.PLAYING);
                    ScriptableSingleton<SoundAssetManager>.Instance.uiSelect.play2D();
                }
                else
                {
                    effectRunner.setState(EffectRunner.State.PAUSED);
                    ScriptableSingleton<SoundAssetManager>.Instance.uiDeselect.play2D();
                }
            }
        }

        public void onChangePaused(bool paused)
        {
            if (paused)
            {
                // Mirrors onChangePlaying: Pause pauses when not paused, and resumes playing when
                // already paused.
                if (effectRunner.state != EffectRunner.State.PAUSED)
                {
                    effectRunner.setState(EffectRunner.State.PAUSED);
                    ScriptableSingleton<SoundAssetManager>.Instance.uiDeselect.play2D();
                }
                else
                {
                    effectRunner.setState(EffectRunner.State.PLAYING);
                    ScriptableSingleton<SoundAssetManager>.Instance.uiSelect.play2D();
                }
            }
        }

        public void onChangeStopped(bool stopped)
        {
            // Stop always sets STOPPED, even if the runner is already stopped.
            if (stopped)
            {
                effectRunner.setState(EffectRunner.State.STOPPED);
                ScriptableSingleton<SoundAssetManager>.Instance.removeZoneStart.play2D();
            }
        }
    }
}
