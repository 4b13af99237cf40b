/*
 * Info window for a speaker. It shows the speaker's song and volume in a music settings panel and
 * turns panel changes into queued speaker commands, skipping values the speaker already has.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Parkitect.UI
{
    public class SpeakerInfoWindow : ObjectInfoWindow<Speaker>
    {
        [SerializeField]
        private MusicSettingsPanel musicSettingsPanel;

        public override void setObject(Speaker speaker)
        {
            base.setObject(speaker);

            musicSettingsPanel.setSelectedSong(speaker.musicReferenceName);
            musicSettingsPanel.setVolume(speaker.musicVolume);

            musicSettingsPanel.OnSelectedSongChanged += onMusicChanged;
            musicSettingsPanel.OnSongVolumeChanged += onMusicVolumeChanged;
        }

        /// <summary>
        /// The renderers to highlight come from the speaker itself.
        /// </summary>
        protected override List<Renderer> getRenderersToHighlight()
        {
            return getObject().getRenderersToHighlight();
        }

        public void onMusicChanged(Jukebox.IPlayableSong selectedSong)
        {
            // A null song is applied directly through setMusic rather than through a command.
            if (selectedSong == null)
            {
                getObject().setMusic(null);
                return;
            }

            // A command is queued only when the chosen song's reference name differs from the
            // speaker's.
            if (!selectedSong.getReferenceName().Equals(getObject().musicReferenceName))
                CommandController.Instance.addCommand(new SpeakerChangeMusicReferenceNameCommand(getObject(), selectedSong.getReferenceName()));
        }

        public void onMusicVolumeChanged(float volume)
        {
            if (volume != getObject().musicVolume)
                CommandController.Instance.addCommand(new SpeakerChangeMusicVolumeCommand(getObject(), volume));
        }
    }
}
