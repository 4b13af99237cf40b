// Stand-in for the text library: text components keep their text and style, the input field and dropdown keep
// their values and tell listeners as the library's controls do (the ...WithoutNotify setters do not). No glyph is
// laid out or drawn, so text has no size and no link is under the pointer.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    public struct TMP_LinkInfo
    {
        public string linkID;
        public string GetLinkID() { return linkID ?? ""; }
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
        public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }
        public TMP_FontAsset font { get; set; }
        public Vector4 margin { get; set; }
        public Bounds bounds => new Bounds(Vector3.zero, Vector3.zero);
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public static class TMP_TextUtilities
    {
        // No glyph is laid out, so no link is under any point.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) { return -1; }
    }

    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard = 0, Autocorrected = 1, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Name = 5, EmailAddress = 6, Password = 7, Pin = 8, Custom = 9 }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [SerializeField] protected string m_Text = "";
        public TMP_Text textComponent;
        public ContentType contentType = ContentType.Standard;
        public OnValidateInput onValidateInput;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public int caretPosition { get; set; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public bool isFocused { get; private set; }
        public bool wasCanceled { get; private set; }

        public TMP_FontAsset fontAsset
        {
            get { return textComponent != null ? textComponent.font : null; }
            set { if (textComponent != null) textComponent.font = value; }
        }

        public string text { get { return m_Text; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        private void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (m_Text == value)
                return;
            m_Text = value;
            caretPosition = Mathf.Min(caretPosition, value.Length);
            ForceLabelUpdate();
            if (sendCallback)
                onValueChanged.Invoke(value);
        }

        // Shows the text on the label (dots for a password).
        public void ForceLabelUpdate()
        {
            if (textComponent != null)
                textComponent.text = contentType == ContentType.Password ? new string('*', m_Text.Length) : m_Text;
        }

        public void ActivateInputField()
        {
            // Focus is set at once here. The library's field only marks itself to activate and
            // takes focus on a later update, so isFocused stays false until then.
            isFocused = true;
            wasCanceled = false;
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text { get; set; }
            public Sprite image { get; set; }
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private int m_Value;
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get; set; } = new List<OptionData>();

        public int value { get { return m_Value; } set { Set(value, true); } }
        public void SetValueWithoutNotify(int input) { Set(input, false); }

        // The value stays within the options.
        private void Set(int input, bool sendCallback)
        {
            int v = Mathf.Clamp(input, 0, Mathf.Max(0, options.Count - 1));
            if (m_Value == v)
                return;
            m_Value = v;
            if (sendCallback)
                onValueChanged.Invoke(v);
        }

        // No caption is drawn, so there is nothing to refresh.
        public void RefreshShownValue() { }

        public void AddOptions(List<string> options)
        {
            foreach (string s in options)
                this.options.Add(new OptionData(s));
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
        }
    }
}
