/*
 * Uploads or updates one piece of game content through a chosen content provider. setItem must run
 * first: it fills the provider dropdown, picks the first provider, and shows the name, preview and
 * description. onShare copies the description into the item and starts the provider's store call,
 * polling its progress into a slider. onResult stops the polling, registers the content on
 * success, and reports the outcome in a message bubble. Switching provider rebuilds the
 * provider-specific panel and the Share/Update label.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ShareItemWindow : UIWindow
    {
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TMP_InputField descriptionInputField;
        [SerializeField] private RawImage iconImage;
        [SerializeField] private Button uploadButton;
        [SerializeField] private TextMeshProUGUI uploadButtonText;
        [SerializeField] private ProgressIcon progressIcon;
        [SerializeField] private Slider progressSlider;
        [SerializeField] private RectTransform providerSpecificContent;
        [SerializeField] private TMP_Dropdown providerSelectionDropdown;

        private ContentProviderItem contentProviderItem;
        private IContentProvider contentProvider;
        private RectTransform providerSpecificContentInstance;
        private Coroutine progressUpdater;

        public void setItem(ContentProviderItem contentProviderItem)
        {
            this.contentProviderItem = contentProviderItem;

            providerSelectionDropdown.ClearOptions();

            // Dropdown indices follow the order of this copy, and onChangeSelectedContentProvider
            // uses those indices on the manager's list.
            IList<IContentProvider> providers =
                new List<IContentProvider>(ContentProviderManager.Instance.getContentProviders());
            if (providers.Count > 0)
            {
                for (int i = 0; i < providers.Count; i++)
                {
                    providerSelectionDropdown.options.Add(new TMP_Dropdown.OptionData(providers[i].getProviderName()));
                }

                providerSelectionDropdown.RefreshShownValue();

                contentProvider = providers[0];
            }
            else
            {
                // With no providers, contentProvider stays unset, uploading is disabled and the
                // provider-specific panel is skipped.
                uploadButton.interactable = false;
            }

            nameText.text = contentProviderItem.gameContent.getName();
            Texture2D previewTex = contentProviderItem.gameContent.getPreviewImage();
            if (previewTex != null)
            {
                iconImage.texture = previewTex;
            }
            else
            {
                iconImage.texture = UIAssetManager.Instance.noImageTexture;
            }

            // An empty description is seeded from the content's own description; if both are null,
            // the input field keeps its current text.
            if (string.IsNullOrEmpty(contentProviderItem.description))
                contentProviderItem.description = contentProviderItem.gameContent.getDescription();
            if (contentProviderItem.description != null)
                descriptionInputField.text = contentProviderItem.description;

            updateContentProviderSpecificInfo();
        }

        private void updateContentProviderSpecificInfo()
        {
            // The previous provider's panel is destroyed before a new one is requested, so only
            // one panel sits under providerSpecificContent at a time.
            if (providerSpecificContentInstance != null)
                Destroy(providerSpecificContentInstance.gameObject);

            if (contentProvider == null)
                return;

            providerSpecificContentInstance = contentProvider.getProviderSpecificInfoPanel();

            if (providerSpecificContentInstance != null)
                providerSpecificContentInstance.SetParent(providerSpecificContent, false);


            // Content that already has an id for this provider is updated rather than shared, and
            // its description field is hidden.
            if (contentProviderItem.gameContent.hasId(contentProvider))
            {
                uploadButtonText.text = I18N.GetString("Update");
                descriptionInputField.gameObject.SetActive(false);
            }
            else
            {
                uploadButtonText.text = I18N.GetString("Share");
                descriptionInputField.gameObject.SetActive(true);
            }
        }

        public void onShare()
        {
            contentProviderItem.description = descriptionInputField.text;

            uploadButton.interactable = false;
            progressIcon.setState(ProgressIcon.State.WORKING);
            // store returns a progress receiver that the coroutine polls; the coroutine handle is
            // kept so onResult can stop it.
            progressUpdater =
                StartCoroutine(progressUpdaterCoroutine(
                    contentProvider.store(contentProviderItem, onResult)));
        }

        private void onResult(IContentProvider contentProvider, AbstractGameContent gameContent,
            bool success, string resultMessage, ContentProviderFinishFlag finishFlag)
        {
            if (progressUpdater != null)
            {
                // The polling loop never ends by itself, so it is stopped as soon as a result
                // arrives.
                StopCoroutine(progressUpdater);
                progressUpdater = null;
            }

            if (success)
            {
                // A successful store registers the content's path for this provider with the
                // manager.
                ContentProviderManager.Instance.addGameContent(contentProvider, gameContent.path);
            }

            updateUIShareResult(success, resultMessage);

            // another update step is needed, try it
            if (finishFlag == ContentProviderFinishFlag.NEED_RECREATE)
            {
                // NEED_RECREATE calls onRecreate on the content and, if the window still exists,
                // rebuilds the provider panel and button label for the next step.
                gameContent.onRecreate(contentProvider);
                if (this != null)
                    updateContentProviderSpecificInfo();
            }
        }

        private void updateUIShareResult(bool success, string resultMessage)
        {
            // Unity's overloaded == reports a destroyed component as null, so results arriving
            // after the window has closed leave its UI alone.
            if (this == null)
                return;

            MessageBubble progressMessageBubble =
                MessageBubble.launch(uploadButton.GetComponent<RectTransform>() as RectTransform, resultMessage);
            if (!success)
            {
                progressIcon.setState(ProgressIcon.State.FAILURE);
                progressMessageBubble.setBackgroundColor(UIAssetManager.Instance.colorMessageBubbleBackgroundError);
                // On failure the upload button becomes usable again for a retry; on success it
                // stays disabled.
                uploadButton.interactable = true;
            }
            else
            {
                progressIcon.setState(ProgressIcon.State.SUCCESS);
            }
        }

        public void onChangeSelectedContentProvider(int index)
        {
            IContentProvider newContentProvider = ContentProviderManager.Instance.getContentProviders()[index];
            if (newContentProvider == contentProvider)
                return;

            contentProvider = newContentProvider;
            updateContentProviderSpecificInfo();
        }

        IEnumerator progressUpdaterCoroutine(ContentProviderProgressReceiver progressReceiver)
        {
            while (true)
            {
                // Polls every 0.1 s of real time, so the slider keeps updating even when the
                // game's time scale is zero.
                progressSlider.value = progressReceiver();
                yield return new WaitForSecondsRealtime(0.1f);
            }
        }
    }
}
