/*
 * Edits a LayeredText object's text, colours, size and font. When the object's isPreview flag is
 * set, each change is applied to it directly, stored with the builder, and sent as a
 * cursor-attachment command. Otherwise the change goes through a command that acts on the object
 * itself. Closing the window while the text is empty queues a DestructCommand for the object.
 * LateUpdate keeps track of the input field's caret while it is focused.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class LayeredTextInfoWindow : ObjectInfoWindow<LayeredText>
    {
        [SerializeField] private TMP_InputField textInput;

        [SerializeField] private ColorPickerButton colorPickerButton;
        [SerializeField] private UISizeChangerButton sizeChangerButton;
        [SerializeField] private TMP_Dropdown fontSelectionDropdown;

        private LayeredTextBuilder builder;

        private bool updateCursorPosition = false;
        private int caretPosition = 0;
        
        protected override void Awake()
        {
            base.Awake();
            
            // Options are added in the order of AssetManager.Instance.fonts, so a dropdown index
            // matches the font index used by fontIndex and getFont.
            foreach (FontContainer font in AssetManager.Instance.fonts)
            {
                var data = new TMP_Dropdown.OptionData();
                data.text = font.displayName;
                fontSelectionDropdown.options.Add(data);
            }
            
            fontSelectionDropdown.RefreshShownValue();
        }

        public void OnEnable()
        {
            base.OnEnable();
            
            // Subscribed in OnEnable, so the colour and size handlers only run while the window is
            // enabled.
            colorPickerButton.OnColorChanged += onColorsChanged;
            sizeChangerButton.OnSizeChanged += onSizeChanged;
        }

        public void OnDisable()
        {
            sizeChangerButton.closeWindow();
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            //remove building without any text.
            if ( string.IsNullOrEmpty(getObject().text))
                CommandController.Instance.addCommand(new DestructCommand(getObject()));
        }

        public override void setObject(LayeredText layeredText)
        {
            base.setObject(layeredText);
            
            // With empty text the input field keeps what it already holds.
            if (!string.IsNullOrEmpty(layeredText.text))
            {
                textInput.text = layeredText.text;
            }
            
            fontSelectionDropdown.value = layeredText.fontIndex;
            
            colorPickerButton.setPalette(layeredText.customColors.getColors());
            // The object's current size is read from its x scale.
            sizeChangerButton.setCustomSize(layeredText.gameObject.transform.localScale.x);
            // The size limits come from the object's customSize, so the size changer's range
            // matches each object.
            sizeChangerButton.minSize = layeredText.customSize.minSize;
            sizeChangerButton.maxSize = layeredText.customSize.maxSize;
        }
        
        public void setBuilder(LayeredTextBuilder builder)
        {
            this.builder = builder;
        }

        public void onTextChanged(string text)
        {
            // In preview mode the text is set directly and stored for the builder; builder may be
            // null, hence the null-conditional call.
            if (getObject().isPreview)
            {
                getObject().text = text;
                builder?.storeCustomText(text);
                CommandController.Instance.addCommand(new ChangeCursorAttachmentTextCommand(text));
            }
            else
            {
                CommandController.Instance.addCommand(new LayeredTextSetTextCommand(getObject(), text));
            }
        }

        private void onColorsChanged(int selectedColorIndex)
        {
            if (getObject().isPreview)
            {
                getObject().customColors.setColors(colorPickerButton.getColors());
                // Colours and size are stored through the static Builder, while text and font use
                // the instance set by setBuilder.
                Builder.storeCustomColors(getObject(), colorPickerButton.getColors());
                CommandController.Instance.addCommand(new ChangeCursorAttachmentColorsCommand(colorPickerButton.getColors()));
            }
            else
            {
                CommandController.Instance.addCommand(new CustomColorsSetCommand(getObject(), colorPickerButton.getColors()));
            }
        }

        private void onSizeChanged(float size)
        {
            if (getObject().isPreview)
            {
                getObject().customSize.setValue(size);
                Builder.storeCustomSize(getObject(), size);
                CommandController.Instance.addCommand(new ChangeCursorAttachmentSizeCommand(size));
            }
            else
            {
                CommandController.Instance.addCommand(new CustomSizeSetCommand(getObject(), size));
            }
        }

        /// <summary>
        /// Unlike the other handlers, it sets fontIndex and queues LayeredTextSetFontCommand in
        /// both modes, and also swaps the input field's font so the typed text renders in the
        /// chosen font.
        /// </summary>
        public void onFontChanged(int index)
        {
            getObject().fontIndex = index;
            textInput.fontAsset = AssetManager.Instance.getFont(index).fontAsset;

            builder?.storeCustomFont(index);
            CommandController.Instance.addCommand(new LayeredTextSetFontCommand(getObject(), index));
        }

        /// <summary>
        /// Runs after the input field's own updates each frame, so the stored caretPosition is that
        /// frame's final value.
        /// </summary>
        private void LateUpdate()
        {
            if (textInput.isFocused)
            {
                // When the flag is set, the saved caret is put back as anchor, focus and caret,
                // which collapses any selection to that point. The flag is then cleared, so this
                // happens once.
                if (updateCursorPosition)
                {
                    updateCursorPosition = false;
                    textInput.selectionAnchorPosition = caretPosition;
                    textInput.selectionFocusPosition = caretPosition;
                    textInput.caretPosition = caretPosition;
                }

                caretPosition = textInput.caretPosition;
            }
        }

    }
}
