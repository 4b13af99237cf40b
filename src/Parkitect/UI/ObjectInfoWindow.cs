/*
 * Base for a window that inspects one scene object of type T. setObject binds the object, passes
 * it to every tab below including inactive ones, subscribes to the object's destruction and the
 * frame's close, places the frame near the mouse and runs onSetupWindow. Subclasses shape the
 * highlight through the virtual hooks for whether to highlight, which renderers, and a color slot
 * or fixed color. When the object is destroyed the window closes itself, and closing removes the
 * destruction handler and the highlight.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace Parkitect.UI
{
    public abstract class ObjectInfoWindow<T> : UIWindow where T : SerializedMonoBehaviour
    {
        protected bool closingWindow { get; private set; }
        private T t;
        protected HighlightOverlayController.HighlightHandle highlightHandle;

        public virtual void setObject(T t)
        {
            // Setting the same object again returns early, so its destruction handler is not added
            // twice.
            if (this.t == t)
                return;

            this.t = t;
            t.OnDestroyed += this.onDoesntExistAnymore;

            // The true argument includes inactive tabs, so tabs not currently shown also receive
            // the object.
            foreach (var tab in GetComponentsInChildren<ObjectInfoTab<T>>(true))
            {
                tab.setObject(t);
            }

            windowFrame.OnClose += this.onWindowClose;
            // Places the frame 15 pixels right of and 25 below the cursor.
            windowFrame.setToScreenPosition(Input.mousePosition + new Vector3(15, -25));

            onSetupWindow();
        }

        protected T getObject()
        {
            return this.t;
        }

        protected virtual void onWindowClose(UIWindowFrame window)
        {
            // While the game is quitting, nothing is unsubscribed or unhighlighted.
            if (GameController.Instance.isQuittingGame)
                return;

            if (this.t != null)
            {
                t.OnDestroyed -= this.onDoesntExistAnymore;
            }

            closingWindow = true;
            removeHighlight();
        }

        protected virtual bool shouldBeHighlighted(T serializedMonoBehaviour)
        {
            return true;
        }

        protected virtual int getHighlightCustomColorSlot()
        {
            return -1;
        }

        protected virtual Color? getHighlightFixedCustomColor()
        {
            return null;
        }

        protected virtual void addHighlight()
        {
            // Any earlier handle is removed first, so repeated calls leave at most one highlight.
            this.highlightHandle?.remove();

            var renderersToHighlight = getRenderersToHighlight();

            // Null or an empty list means no highlight and a null handle.
            if (renderersToHighlight != null && renderersToHighlight.Count > 0)
            {
                this.highlightHandle = HighlightOverlayController.Instance.add(
                    renderersToHighlight, 
                    this.getHighlightCustomColorSlot(),
                    this.getHighlightFixedCustomColor()
                );
            }
            else
            {
                this.highlightHandle = null;
            }
        }

        protected virtual void removeHighlight()
        {
            this.highlightHandle?.remove();
            this.highlightHandle = null;
        }

        protected void refreshHighlight()
        {
            // Unlike onSetupWindow, this also removes an existing highlight once the object should
            // no longer be highlighted.
            if (this.shouldBeHighlighted(getObject()))
            {
                this.addHighlight();
            }
            else
            {
                this.removeHighlight();
            }
        }

        protected virtual List<Renderer> getRenderersToHighlight()
        {
            return null;
        }

        protected virtual void onDoesntExistAnymore()
        {
            // Returns without closing while the game quits or when the frame no longer exists.
            if (GameController.Instance.isQuittingGame || windowFrame == null)
            {
                return;
            }

            windowFrame.close();
        }

        protected virtual void onSetupWindow()
        {
            // Resets the closing flag that onWindowClose sets, before the highlight is applied.
            this.closingWindow = false;

            if (this.shouldBeHighlighted(t))
            {
                this.addHighlight();
            }
        }
    }
}
