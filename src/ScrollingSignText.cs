using TMPro;
using UnityEngine;

/// <summary>
/// The running text of a sign: shows its text (in a text component below it, if there is one)
/// and scrolls the sign's text material sideways, wrapping round.
/// </summary>
public class ScrollingSignText : MonoBehaviour
{
    public float scrollSpeed = 0.1f;

    private string text = "";
    private Renderer textRenderer;
    private TMP_Text textComponent;
    private float offset;

    private void Awake()
    {
        textRenderer = GetComponent<Renderer>();
        textComponent = GetComponentInChildren<TMP_Text>();
    }

    public void setText(string text)
    {
        this.text = text ?? "";
        offset = 0;
        if (textComponent != null)
        {
            textComponent.text = this.text;
        }
    }

    public string getText()
    {
        return text;
    }

    public void setTextColor(Color color)
    {
        if (textComponent != null)
        {
            textComponent.color = color;
        }
        if (textRenderer != null)
        {
            textRenderer.material.color = color;
        }
    }

    private void Update()
    {
        if (textRenderer == null)
        {
            return;
        }
        offset = Mathf.Repeat(offset + scrollSpeed * Time.deltaTime, 1f);
        textRenderer.material.mainTextureOffset = new Vector2(offset, 0f);
    }
}
