/*
 * Window component that keeps the frame handed to it through onAttachedToWindowFrame.
 */
namespace Parkitect.UI
{
    public class UIWindow : UIWindowBase
    {
        public UIWindowFrame windowFrame { get; private set; }
        
        public virtual void onAttachedToWindowFrame(UIWindowFrame windowFrame) {
            this.windowFrame = windowFrame;
        }
    }
}
