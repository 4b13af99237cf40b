/*
 * Delete button for one content row. It asks for confirmation, then shows a working icon and
 * disables itself while the content is deleted through a callback. On success it raises OnDeleted
 * for the owning row; on failure it shows the result message in an error-colored bubble and
 * returns to its idle state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class DeleteGameContentButton : MonoBehaviour
    {
        public delegate void OnDeletedHandler();

        public event OnDeletedHandler OnDeleted; 
        
        [SerializeField] private Image defaultIcon;
        [SerializeField] private ProgressIcon progressIcon;
        
        private AbstractGameContent gameContent;
        private RectTransform rectTransform;
        private Button button;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            button = GetComponent<Button>();
        }

        public void setGameContent(AbstractGameContent gameContent)
        {
            this.gameContent = gameContent;
            
            // Built-in content gets no delete button; the rest of this method resets the icon,
            // interactivity and progress state left by an earlier delete on a reused row.
            gameObject.SetActive(gameContent.contentSource != AbstractGameContent.ContentSource.BUILT_IN);
                       
            defaultIcon.gameObject.SetActive(true);
            button.interactable = true;
            progressIcon.setState(ProgressIcon.State.NONE);
        }

        public void onDelete()
        {
            ConfirmationBubble.launch(rectTransform, delegate
            {
                defaultIcon.gameObject.SetActive(false);
                // Disabling the button keeps a second delete from starting while one is in
                // progress.
                button.interactable = false;
                progressIcon.setState(ProgressIcon.State.WORKING);
                
                gameContent.delete(onDeleted);
            });
        }

        private void onDeleted(bool successful, string resultMessage)
        {
            if (successful)
            {
                OnDeleted?.Invoke();
            }
            else
            {
                MessageBubble progressMessageBubble = MessageBubble.launch(rectTransform, resultMessage);
                progressIcon.setState(ProgressIcon.State.NONE);
                progressMessageBubble.setBackgroundColor(UIAssetManager.Instance.colorMessageBubbleBackgroundError);

                defaultIcon.gameObject.SetActive(true);
                button.interactable = true;
            }
        }
    }
}
