/*
 * Keeps open windows in a back-to-front list, and the last unpinned window in it is the foremost
 * one. Spawning first works out a tag, either the caller's or the prefab's uniqueTagString. An
 * open window with that tag is brought forward and highlighted, a remembered closed one is
 * reopened, and otherwise a new frame is instantiated, given the content, parented here and
 * announced. Changes of foremost window notify both the old and the new frame. A modal foremost
 * window blocks requestBringWindowToFront. The collision resolvers found at Awake adjust windows,
 * and a clamp to the screen follows them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using System.Linq;

namespace Parkitect.UI
{
	public class UIWindowsController : MonoBehaviour
	{
		private static UIWindowsController __instance;

		/// <summary>
		/// Lazily instantiates the controller prefab and returns whatever that object's Awake
		/// assigned to __instance.
		/// </summary>
		public static UIWindowsController Instance
		{
			get
			{
				if (__instance == null)
					Instantiate(ScriptableSingleton<UIAssetManager>.Instance.uiWindowsControllerGO);
				return __instance;
			}
		}

		/// <summary>
		/// Lets callers check for a controller without creating one the way Instance would.
		/// </summary>
		public static bool Exists => __instance != null;

		public RectTransform rectTransform { get; private set; }

		public Texture2D moveCursor;
		public Texture2D resizeCursor;

		private List<UIWindowFrame> uiWindows = new List<UIWindowFrame>();
		/// <summary>
		/// Frames removed with rememberClosed are kept here, so that spawning with the same tag can
		/// reopen them instead of building new ones.
		/// </summary>
		private List<UIWindowFrame> closedUIWindows = new List<UIWindowFrame>();
		private WindowCollisionResolver[] windowCollisionResolvers;

		private UIWindowFrame foremostWindow = null;

		void Awake()
		{
			__instance = this;
			this.rectTransform = GetComponent<RectTransform>();
			// Resolvers are gathered once, so resolvers created later are not used.
			this.windowCollisionResolvers = FindObjectsOfType<WindowCollisionResolver>();
		}

		private void OnDestroy()
		{
			__instance = null;
		}

		public bool isModalWindowOpen()
		{
			return this.foremostWindow != null && foremostWindow.windowSettings.modal;
		}

        public void resolveWindowCollisions(UIWindowFrame windowFrame)
        {
            foreach (var resolver in this.windowCollisionResolvers)
            {
                resolver.resolveCollision(windowFrame);
            }

            windowFrame.limitToScreenBounds();
        }

        public void pushOutOfColliders(UIWindowFrame windowFrame)
        {
            foreach (var resolver in this.windowCollisionResolvers)
            {
                resolver.pushOut(windowFrame);
            }
            windowFrame.limitToScreenBounds();
        }

        public void requestBringWindowToFront(UIWindowFrame windowFrame)
		{
			if(!isModalWindowOpen())
				bringWindowToFront(windowFrame);
		}

		/// <summary>
		/// Remove then Add moves the frame to the end of the list, and SetAsLastSibling draws it on
		/// top. A frame that was not in the list, such as a closed one, gets added.
		/// </summary>
		public void bringWindowToFront(UIWindowFrame windowFrame)
		{
			this.uiWindows.Remove(windowFrame);
			this.uiWindows.Add(windowFrame);
			windowFrame.rectTransform.SetAsLastSibling();

			updateForemostWindow();
		}

		private void addWindow(UIWindowFrame windowFrame)
		{
			windowFrame.open();
			windowFrame.transform.SetParent(transform, false);
			this.uiWindows.Add(windowFrame);

			updateForemostWindow();
		}

		/// <summary>
		/// Clearing the foremost window first makes sure the removed frame hears
		/// onForemostChanged(false), even when the list is now empty and the update below returns
		/// early.
		/// </summary>
		public void removeWindow(UIWindowFrame windowFrame, bool rememberClosed = false)
		{
			this.uiWindows.Remove(windowFrame);

			if (rememberClosed)
			{
				this.closedUIWindows.Add(windowFrame);
			}

			if (this.foremostWindow == windowFrame)
			{
				this.foremostWindow = null;
				windowFrame.onForemostChanged(false);
			}

			updateForemostWindow();
		}

		/// <summary>
		/// Scans from the top for the first unpinned frame. For example, with [A, B pinned], A
		/// becomes foremost. If every frame is pinned, the foremost window becomes null and the old
		/// one is notified. An empty list changes nothing.
		/// </summary>
		public void updateForemostWindow()
		{
			if(uiWindows.Count <= 0)
				return;

			UIWindowFrame foremost = null;

			for (int i = uiWindows.Count - 1; i >= 0; i--)
			{
				UIWindowFrame currentTop = uiWindows[i];
				if (!currentTop.pinned)
				{
					foremost = currentTop;
					break;
				}
			}

			if(foremost == this.foremostWindow)
				return;

			var oldForemost = this.foremostWindow;

			this.foremostWindow = foremost;

			if (oldForemost != null)
			{
				oldForemost.onForemostChanged(false);
			}

			if (this.foremostWindow != null)
			{
				foremostWindow.onForemostChanged(true);
			}
		}

		public bool isForemost(UIWindowFrame windowFrame)
		{
			// Passing null never matches, because of the null check.
			return this.foremostWindow != null && this.foremostWindow == windowFrame;
		}

		public ReadOnlyCollection<UIWindowFrame> getWindows()
		{
			return this.uiWindows.AsReadOnly();
		}

		public bool closeForemostWindow()
		{
			if (this.foremostWindow != null && foremostWindow.windowSettings.closable)
			{
				this.foremostWindow.close();
				return true;
			}

			return false;
		}

		public bool foremostWindowIsBuilderWindow()
		{
			// Tests the builder bit, 1, of the exclusion mask. This is separate from the
			// isBuilderWindow flag checked below.
			return this.foremostWindow != null && (this.foremostWindow.windowSettings.mask &
			                                       UIWindowSettings.MASK_BUILDER) != 0;
		}

		public bool foremostWindowHasBuilderWindowFlag()
		{
			return this.foremostWindow != null && this.foremostWindow.windowSettings.isBuilderWindow;
		}
        
		private UIWindowFrame getTaggedWindow(object uniqueTag)
		{
			// A null tag means no reuse, so every spawn without a tag creates a new window.
			if (uniqueTag == null) return null;

			foreach (var window in uiWindows)
			{
				// Strings compare by value here, so two spawns with the same uniqueTagString reach
				// the same window.
				if (!uniqueTag.Equals(window.windowSettings.uniqueTag)) continue;
				this.bringWindowToFront(window);
				window.highlight();
				return window;
			}

			foreach (var window in closedUIWindows)
			{
				if (!uniqueTag.Equals(window.windowSettings.uniqueTag)) continue;

				// The frame is re-added to the open list before it reopens. The method returns
				// right after Remove, so the loop never continues over the changed list.
				bringWindowToFront(window);
				window.open();
				closedUIWindows.Remove(window);
				return window;
			}

			return null;
		}

		private object getWindowTag(GameObject windowPrefab, object uniqueTagDefaultValue)
		{
			if (uniqueTagDefaultValue != null)
				return uniqueTagDefaultValue;

			// Inactive children are searched too. An empty uniqueTagString counts as no tag.
			var windowSettings = windowPrefab.GetComponentInChildren<UIWindowSettings>(true);
			if (windowSettings != null && windowSettings.uniqueTagString.Length > 0)
				return windowSettings.uniqueTagString;

			return null;
		}

		public T spawnWindowFromPrefab<T>(T contentPrefab, object uniqueTag = null) where T : UIWindow
		{
			uniqueTag = getWindowTag(contentPrefab.gameObject, uniqueTag);

			UIWindowFrame uiWindowFrame = getTaggedWindow(uniqueTag);
			// Returns null when the reused window's content is not a T.
			if (uiWindowFrame != null) return uiWindowFrame.windowContent as T;
            

            // Only this path copies the prefab. spawnWindow uses the content it was given as it
            // is.
            T content = Instantiate(contentPrefab);
            this.instantiateWindow(content, uniqueTag);

            return content;
		}

		public UIWindowFrame spawnWindow(UIWindow windowContent, object uniqueTag = null)
		{
			uniqueTag = getWindowTag(windowContent.gameObject, uniqueTag);

			UIWindowFrame existingUIWindowFrame = getTaggedWindow(uniqueTag);
			if (existingUIWindowFrame != null) return existingUIWindowFrame;

			return instantiateWindow(windowContent, uniqueTag);
		}

		private UIWindowFrame instantiateWindow(UIWindow windowContent, object uniqueTag = null)
		{
			var newUiWindowFrame = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.uiWindowFrameGO);
			newUiWindowFrame.setContent(windowContent);
			// Storing the tag on the new frame lets getTaggedWindow find it on later spawns.
			newUiWindowFrame.windowSettings.uniqueTag = uniqueTag;

			this.addWindow(newUiWindowFrame);

			// The event fires after the window is parented, listed and made foremost.
			InternalEventManager.Instance.RaiseOnWindowOpened(newUiWindowFrame);
			return newUiWindowFrame;
		}
	}
}
