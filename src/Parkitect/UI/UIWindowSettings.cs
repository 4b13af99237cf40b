/*
 * Configuration component that window frames and the window controller read. It holds the allowed
 * resize axes, the pin, modal, minimize and close behaviour, optional maximum sizes, where the
 * window spawns, the exclusion mask bits and an optional unique tag. The controller reads
 * closable, modal, mask, isBuilderWindow and the unique tag from it. Only the title is handed out
 * for string extraction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TooltipAttribute = UnityEngine.TooltipAttribute;

namespace Parkitect.UI
{
	public class UIWindowSettings : MonoBehaviour, IExtractString
	{
		#region Settings

		/// <summary>
		/// Combined as flags: Horizontal | Vertical gives 3, which means the window can be resized
		/// on both axes.
		/// </summary>
		[Flags]
		public enum Resizeability
		{
			Horizontal = 1,
			Vertical = 2
		}

		public enum SpawnLocation
		{
			Free,
			BottomMenu,
			LeftMenu
		}

		[EnumFlags] public Resizeability resizeability = Resizeability.Horizontal | Resizeability.Vertical;

		public bool pinnable = true;
		public bool modal;
		public bool minimizable;

        public bool closable = true;
		public bool destroyWhenClosed = true;

        [Tooltip("Should other windows with the same exclusion mask be closed, even if they are pinned?")]
        public bool closeOthersEvenIfPinned = true;

        //Window Dimensions
        public bool contentDeterminesWindowSize;

		public bool hasMaxWidth;

		[OnlyVisibleIf("hasMaxWidth", true)]
		public float maxWidth;

		public bool hasMaxHeight;

		[OnlyVisibleIf("hasMaxHeight", true)]
		public float maxHeight;

		//Positioning
		[Tooltip(
			 "Default position on screen, with 0:0 being the lower left corner and 1:1 being the upper right corner")]
		[OnlyVisibleIf("spawnLocation", UIWindowSettings.SpawnLocation.Free)]
		public Vector2 defaultWindowPosition = Vector2.one / 2;

		public string title;

		//Exclusion mask
		[HideInInspector] public int mask;

		/// <summary>
		/// Index i names the mask bit 1 &lt;&lt; i. For example, "Shop Info" sits at index 5 and
		/// matches MASK_SHOP_INFO, which is 32.
		/// </summary>
		public static string[] maskNames =
		{
			"Builder", "Finances", "Load Game", "Person Info",
			"Attraction Info", "Shop Info", "Effects Info", "Speaker Info"
		};

		public const int MASK_BUILDER = 1;
		public const int MASK_FINANCES = 2;
		public const int MASK_LOADGAME = 4;
		public const int MASK_PERSON_INFO = 8;
		public const int MASK_ATTRACTION_INFO = 16;
		public const int MASK_SHOP_INFO = 32;
		public const int MASK_EFFECTS_INFO = 64;
		public const int MASK_SPEAKER_INFO = 128;

		//Unique Window
		public string uniqueTagString;
		/// <summary>
		/// Set at runtime by the controller, either from the caller's tag or from uniqueTagString.
		/// Spawning compares it with Equals to reuse an open or closed window.
		/// </summary>
		[NonSerialized] public object uniqueTag;

		//Prefered location
		public SpawnLocation spawnLocation;

		public bool isBuilderWindow;
        #endregion

        #region IExtractString

        /// <summary>
        /// Yields only the title and no other field.
        /// </summary>
        public IEnumerable<object> extractString()
        {
            yield return title;
        }

        #endregion
    }
}
