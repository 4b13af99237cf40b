/*
 * One game-speed button per speed level: a click asks the game controller to change speed, and the
 * button highlights itself when the resulting speed matches its level. Awake reads the current
 * speed from the multiplayer controller in multiplayer and otherwise from Time.timeScale. Local
 * and multiplayer speed events both feed the same highlight logic.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class TimeSpeedControlButton : MonoBehaviour, IPointerClickHandler
    {
        public int speedLevel;
        public Image image;
        private Color selectedColor = new Color(1.0f, 0.65f, 0.0f);
        private Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 0.25f);

        public Button button { get; private set; }
        
        private void Awake()
        {
            button = GetComponent<Button>();
            
            EventManager.Instance.OnTimeSpeedChanged += onGameSpeedChanged;
            InternalEventManager.Instance.OnMultiplayerGameSpeedChanged += onMultiplayerGameSpeedChanged;
            
            float speed = Time.timeScale;
            if (CommandController.Instance.isInMultiplayerMode())
            {
                speed = CommandController.Instance.multiplayerController.gameSpeed;
            }
            
            // Exact comparison with the integer level: a time scale of 2 selects only level 2.
            if (speed == speedLevel)
            {
                image.color = selectedColor;
                setDisabledColor(false);
            }
            else
            {
                setDisabledColor(true);
            }
        }

        void OnDestroy()
        {
            if (EventManager.Exists)
            {
                EventManager.Instance.OnTimeSpeedChanged -= onGameSpeedChanged;
            }

            if (InternalEventManager.Exists)
            {
                InternalEventManager.Instance.OnMultiplayerGameSpeedChanged -= onMultiplayerGameSpeedChanged;
            }
        }

        // happens when ui button is clicked
        public void OnPointerClick(PointerEventData eventData)
        {
            // In multiplayer, only the master player can change the speed, and clicks by other
            // players do nothing.
            if (CommandController.Instance.isInMultiplayerMode() && !CommandController.Instance.multiplayerController.networkClient.getOwnPlayer().isMaster())
            {
                return;
            }
            
            // Holding the key bound to BuildingChangeHeight turns a click on level 1 into a speed
            // of 0.2.
            if (speedLevel == 1 && InputManager.getKey("BuildingChangeHeight"))
            {
                GameController.Instance.triggerChangeGameSpeed(0.2f);
            }
            else
            {
                GameController.Instance.triggerChangeGameSpeed(speedLevel);
            }
        }

        private void onGameSpeedChanged(float oldSpeed, float newSpeed, bool triggeredByUser)
        {
            // Speeds between 0 and 1, such as 0.2, also light the level 1 button, and a speed of 0
            // selects only a level 0 button.
            if (newSpeed == speedLevel || (speedLevel == 1 && newSpeed < 1.0f && newSpeed > 0))
            {
                image.color = selectedColor;
                setDisabledColor(false);
            }
            else
            {
                image.color = Color.white;
                setDisabledColor(true);
            }
        }

        private void onMultiplayerGameSpeedChanged(float oldSpeed, float newSpeed)
        {
            onGameSpeedChanged(oldSpeed, newSpeed, true);
        }
 
        private void setDisabledColor(bool disabled)
        {
            // ColorBlock is a struct, so the copy is changed and assigned back. Unity tints a
            // non-interactable button with disabledColor, so the selected level stays white while
            // the others fade to translucent grey.
            ColorBlock colorBlock = button.colors;
            
            colorBlock.disabledColor = disabled ? disabledColor : Color.white;
            
            button.colors = colorBlock;
        }
    }

}
