/*
 * Lets the player pick a piece of ride music and its volume. The dropdown holds a "None" option
 * followed by one option per jukebox song in the jukebox's order, so option index is song index
 * plus one in both directions. Volume is 0–1 outside this panel and 0–20 on the slider. Changes
 * are only reported through the two events, not applied here.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Jukebox;

namespace Parkitect.UI
{
    public class MusicSettingsPanel : MonoBehaviour
    {
        public delegate void OnSelectedSongChangedHandler(IPlayableSong song);

        public delegate void OnSongVolumeChangedHandler(float volume);

        public event OnSelectedSongChangedHandler OnSelectedSongChanged;

        public event OnSongVolumeChangedHandler OnSongVolumeChanged;

        /// <summary>
        /// Top of the slider range; e.g. volume 0.35 puts the slider at 7, and a slider at 7
        /// reports 7 / 20 = 0.35.
        /// </summary>
        private const float SLIDER_MAX = 20f;

        [SerializeField] private TMP_Dropdown songSelectionDropdown;
        [SerializeField] private Slider songVolumeSlider;
        [SerializeField] private TextMeshProUGUI songVolumeValue;
        [SerializeField] private TextMeshProUGUI openMusicFolderText;
        
        void Awake()
        {
            var songs = ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSongs();

            this.songSelectionDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("None")));
            for (int i = 0; i < songs.Count; i++)
            {
                // Order here must stay the same as the jukebox list, since setSelectedSong and
                // onSongChanged convert between the two by index.
                this.songSelectionDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetParticularString("Music", songs[i].songTitle)));
            }
            this.songSelectionDropdown.RefreshShownValue();
            
            this.openMusicFolderText.text = I18N.GetString("Music folder: <color=#126CE8FF>{0}</color>", GameController.customMusicPath);
        }

        public void setSelectedSong(string referenceName)
        {
            this.setSelectedSong(ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSong(referenceName));
        }

        /// <summary>
        /// Matched by reference; a null song or one not in the list leaves the dropdown's current
        /// value unchanged rather than selecting None.
        /// </summary>
        public void setSelectedSong(IPlayableSong song)
        {
            var songs = ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSongs();
            for (int i = 0; i < songs.Count; i++)
            {
                if (ReferenceEquals(song, songs[i]))
                {
                    // +1 since there is the none option first
                    this.songSelectionDropdown.value = i + 1;

                    break;
                }
            }
        }

        /// <summary>
        ///     Sets the slider value and text to the specified value. Range is from 0-1
        /// </summary>
        public void setVolume(float volume)
        {
            this.songVolumeSlider.value = volume * SLIDER_MAX;
        }
        
        public void onMusicFolderClick()
        {
            Utility.openFileBrowser(GameController.customMusicPath);
        }

        public void onSongChanged(int optionIndex)
        {
            IPlayableSong song = null;

            // Option 0 is None and yields a null song; e.g. option 3 maps to song index 2.
            var index = optionIndex - 1;
            
            if (index >= 0)
                song = ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSong(index);

            OnSelectedSongChanged?.Invoke(song);
        }

        public void onSongVolumeChanged()
        {
            // Listeners get the 0–1 value; e.g. a slider at 10 reports 0.5, shown as a percentage.
            var volume = this.songVolumeSlider.value / SLIDER_MAX;
            this.songVolumeValue.text = TextUtility.formatPercentage(volume);

            OnSongVolumeChanged?.Invoke(volume);
        }
    }
}
