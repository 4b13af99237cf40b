/*
 * Base window behaviour caching its RectTransform in Awake; overriding subclasses must call
 * base.Awake for it to be set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public class UIWindowBase : UIBehaviour
    {
        public RectTransform rectTransform { get; private set; }

        protected override void Awake() {
            base.Awake();

            this.rectTransform = this.GetComponent<RectTransform>();
        }
    }
}
