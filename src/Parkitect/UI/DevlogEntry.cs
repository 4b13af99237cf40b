/*
 * A devlog record edited in the inspector: scenario GUID, date and description text, and an
 * optional picture or video clip.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

namespace Parkitect.UI
{
    [Serializable]
    public class DevlogEntry
    {
        [ScenarioGUIDProperty]
        public string scenarioGUID;
        public string date;
        [Multiline]
        public string description;
        public VideoClip videoClip;
        public Sprite picture;
    }
}
