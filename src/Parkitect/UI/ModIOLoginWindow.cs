/*
 * Runs a two-step email login through the ModIO APIClient. The email step requests a security
 * code, and on success the window switches to the code step, where the entered code is exchanged
 * for an OAuth token. The token is stored on LocalUser, then the authenticated profile is fetched,
 * stored and saved, OnLoggedIn fires and the window closes. Closing the window frame by any other
 * route raises OnCancelled, because onClose is hooked to the frame's close event.
 */
using ModIO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ModIOLoginWindow : UIWindow
    {
        [SerializeField] private RectTransform emailInputPanel;

        [SerializeField] private TMP_InputField emailInput;

        [SerializeField] private Button submitEmailButton;

        [SerializeField] private RectTransform securityCodeInputPanel;

        [SerializeField] private TMP_Text securityCodeDescriptionText;

        [SerializeField] private TMP_InputField securityCodeInput;

        [SerializeField] private Button submitSecurityCodeButton;

        public override void onAttachedToWindowFrame(UIWindowFrame windowFrame)
        {
            base.onAttachedToWindowFrame(windowFrame);

            // Hooking the frame's close event makes OnCancelled fire whichever way the window gets
            // closed, including the close button of the frame itself.
            windowFrame.OnClose += this.onClose;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Every enable starts again at the email step, even if a code was requested earlier.
            emailInputPanel.gameObject.SetActive(true);
            securityCodeInputPanel.gameObject.SetActive(false);
        }


        public void onSubmitEmail()
        {
            // The button stays disabled while the request runs, which blocks duplicate
            // submissions. Only the error callback turns it back on, because success moves on to
            // the code panel.
            submitEmailButton.interactable = false;

            APIClient.SendSecurityCode(emailInput.text, delegate(APIMessage message) { onSecurityCodeSent(); },
                delegate(WebRequestError e)
                {
                    submitEmailButton.interactable = true;
                    ErrorMessageController.showErrorMessage(e.displayMessage);
                });
        }

        private void onSecurityCodeSent()
        {
            // The entered email is echoed into the prompt, so the user sees where the code was
            // sent.
            securityCodeDescriptionText.text =
                I18N.GetString("Please enter the security code that was sent to {0}:", emailInput.text);

            emailInputPanel.gameObject.SetActive(false);
            securityCodeInputPanel.gameObject.SetActive(true);
        }

        public void onSubmitSecurityCode()
        {
            // Same pattern as the email step: disabled during the request and re-enabled only on
            // error.
            submitSecurityCodeButton.interactable = false;

            APIClient.GetOAuthToken(securityCodeInput.text, delegate(string token) { onTokenReceived(token); },
                delegate(WebRequestError e)
                {
                    submitSecurityCodeButton.interactable = true;
                    ErrorMessageController.showErrorMessage(e.displayMessage);
                });
        }

        private void onTokenReceived(string token)
        {
            LocalUser.instance = default;
            LocalUser.OAuthToken = token;

            APIClient.GetAuthenticatedUser(delegate(UserProfile userProfile) { onProfileReceived(userProfile); },
                delegate(WebRequestError e) { ErrorMessageController.showErrorMessage(e.displayMessage); });
        }

        private void onProfileReceived(UserProfile userProfile)
        {
            LocalUser.Profile = userProfile;

            LocalUser.Save(null);

            if (OnLoggedIn != null) OnLoggedIn();

            // Cleared before close() so the frame's close event, which invokes OnCancelled through
            // onClose, does not report a successful login as a cancellation.
            OnCancelled = null;
            close();
        }


        public void close()
        {
            windowFrame.close();
        }

        private void onClose(UIWindowFrame windowFrame)
        {
            // Null-conditional, so nothing runs when there are no subscribers or after a
            // successful login has cleared the event.
            OnCancelled?.Invoke();
        }

        public delegate void OnLoggedInHandler();

        public event OnLoggedInHandler OnLoggedIn;

        public delegate void OnCancelledHandler();

        public event OnCancelledHandler OnCancelled;
    }
}
