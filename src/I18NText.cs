/*
 * Replaces the sibling TextMeshPro label's text with its translation on Awake. The translation is
 * looked up with a context when one is set. The same component also exposes the label's text for
 * string extraction.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[DisallowMultipleComponent]
public class I18NText : MonoBehaviour, IExtractString
{
    public string context;
    
    private void Awake()
    {
        TextMeshProUGUI textField = GetComponent<TextMeshProUGUI>();
        if (textField != null)
        {
            if (!string.IsNullOrEmpty(context))
            {
                // The context tells apart identical source strings that need different
                // translations.
                textField.text = I18N.GetParticularString(context, textField.text);
            }
            else
            {
                textField.text = I18N.GetString(textField.text);
            }
        }
        else
        {
            Debug.LogError(gameObject.transform.GetFullPath() + " doesn't have a text component.");
        }
    }

    /// <summary>
    /// Reads the label's current text, so it yields the source string only if Awake has not already
    /// replaced it with a translation. With a context, the item is a two-element array {context,
    /// text}; without one, it is the bare string.
    /// </summary>
    public IEnumerable<object> extractString()
    {
        TextMeshProUGUI textField = GetComponent<TextMeshProUGUI>();
        if (textField != null)
        {
            if (!string.IsNullOrEmpty(context))
            {
                yield return new string[] { context, textField.text };
            }
            else
            {
                yield return textField.text;
            }
        }
        else
        {
            Debug.LogError(gameObject.transform.GetFullPath() + " doesn't have a text component.");
        }
    }
}
