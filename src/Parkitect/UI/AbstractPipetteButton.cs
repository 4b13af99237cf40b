/*
 * Ties a UI Toggle to one pipette mouse tool of type T so that the two stay in step: the tool's
 * enable and disable events set the toggle, and pipetteButtonClick reads the toggle to register or
 * remove the tool with GameController. A keyboard shortcut flips the toggle, but only while the
 * owning window is foremost. While the tool is the active mouse tool it is ticked every frame.
 * Picking an object, closing the parent window, disabling or destroying the button all remove the
 * tool. Subclasses supply onObjectSelected to act on the picked object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public abstract class AbstractPipetteButton<T> : MonoBehaviour where T : AbstractPipetteTool, new()
    {
        protected UIWindowFrame parentWindow { get; private set; }

        private T pipetteTool;
        private Toggle toggle;

        protected virtual void Awake()
        {
            this.toggle = GetComponent<Toggle>();
            // Each button owns its own tool instance, which the new() constraint allows.
            this.pipetteTool = new T();
            this.pipetteTool.OnDisabled += () => { this.toggle.isOn = false; };
            this.pipetteTool.OnEnabled += () => { this.toggle.isOn = true; };
            // Delegates run in subscription order, so the tool is removed from GameController
            // before the subclass handles the picked object.
            this.pipetteTool.OnObjectSelected += onSelectionStop;
            this.pipetteTool.OnObjectSelected += onObjectSelected;
        }

        protected abstract void onObjectSelected(BuildableObject buildableObject);

        protected virtual void onSelectionStart()
        {
        }

        protected virtual void onSelectionStop(BuildableObject selectedObject)
        {
            GameController.Instance.removeMouseTool(this.pipetteTool);
        }

        protected virtual void Start()
        {
            this.parentWindow = GetComponentInParent<UIWindowFrame>();
            // Closing the parent window removes the tool, so the pipette does not stay active
            // after its window is gone.
            this.parentWindow.OnClose += (UIWindowFrame windowFrame) => { GameController.Instance.removeMouseTool(this.pipetteTool); };
        }

        void Update()
        {
            // The shortcut is ignored while typing in an input field and in any window that is not
            // foremost, so only one pipette button reacts to a press.
            if (InputManager.getKeyDown("PipetteTool") && !UIUtility.isInputFieldFocused() &&
                 UIWindowsController.Instance.isForemost(this.parentWindow))
            {
                this.toggle.isOn = !this.toggle.isOn;
            }

            // Ticking only while this exact tool instance is active keeps other buttons' tools
            // idle.
            if (GameController.Instance.isActiveMouseTool(this.pipetteTool))
                this.pipetteTool.tick();
        }

        protected virtual void OnDisable()
        {
            GameController.Instance.removeMouseTool(this.pipetteTool);
        }

        protected virtual void OnDestroy()
        {
            GameController.Instance.removeMouseTool(this.pipetteTool);
        }

        public void enablePipette()
        {
            this.toggle.isOn = true;
        }

        public virtual void pipetteButtonClick()
        {
            if (this.toggle.isOn)
            {
                GameController.Instance.enableMouseTool(this.pipetteTool);
                this.onSelectionStart();
            }
            else
            {
                GameController.Instance.removeMouseTool(this.pipetteTool);
                // A null object marks a stop without a selection.
                this.onSelectionStop(null);
            }
        }

        public virtual bool isInUse()
        {
            return GameController.Instance.isActiveMouseTool(this.pipetteTool);
        }
    }
}
