/*
 * Collapses or expands the side menu buttons, rotates this toggle to match and stores the state in
 * the settings. Start restores a saved hidden state with instant hides, and onClick flips the
 * setting before rotating and showing or hiding each button in turn.
 */
using System.Collections;
using UnityEngine;

namespace Parkitect.UI
{
    public class SideMenuHiderButton : MonoBehaviour
    {
        public Transform sideMenu;
        private UIMenuButton[] menuButtons;
        private RectTransform rectTransform;
        
        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            menuButtons = sideMenu.GetComponentsInChildren<UIMenuButton>();
        }

        void Start()
        {
            if (Settings.Instance.sideMenuIsHidden)
            {
                foreach (var menuButton in menuButtons)
                {
                    menuButton.hideInstantly();
                }

                StartCoroutine(animateRotation(180));
            }
        }

        public void onClick()
        {
            // Clicks are ignored while the side menu object is inactive, and the setting stays
            // unchanged.
            if (!sideMenu.gameObject.activeSelf)
            {
                return;
            }
            
            Settings.Instance.sideMenuIsHidden = !Settings.Instance.sideMenuIsHidden;
  
            // Stops any rotation or staggered pass left from an earlier click, so two passes never
            // act on the same buttons.
            StopAllCoroutines();

            if (Settings.Instance.sideMenuIsHidden)
            {
                StartCoroutine(animateRotation(180));
            }
            else
            {
                StartCoroutine(animateRotation(0));
            }
            
            StartCoroutine(staggeredShowHide());
        }

        IEnumerator staggeredShowHide()
        {
            foreach (var menuButton in menuButtons)
            {
                if (Settings.Instance.sideMenuIsHidden)
                {
                    menuButton.hide();
                }
                else
                {
                    menuButton.show();
                }

                // Waits 0.03 unscaled seconds after each button, so ten buttons take about 0.3
                // seconds.
                yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(0.03f));
            }
        }
        
        IEnumerator animateRotation(float angle)
        {
            Vector3 rotation = rectTransform.localEulerAngles;

            // DeltaAngle takes the shortest signed difference, so 359.999 and 0 count as done;
            // each frame closes five times the unscaled frame time of the gap, and the assignment
            // after the loop snaps exactly to the target.
            while (Mathf.Abs(Mathf.DeltaAngle(rotation.z, angle)) > 0.01f)
            {
                rotation.z = Mathf.Lerp(rotation.z, angle, Time.unscaledDeltaTime * 5);
                rectTransform.localEulerAngles = rotation;
                yield return null;
            }

            rotation.z = angle;
            rectTransform.localEulerAngles = rotation;
        }
    }
}
