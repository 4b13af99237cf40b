/*
 * Single-field rename dialog. setName fills the field unless the name is null or empty, and
 * confirm raises OnConfirmed with the field's text before closing.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
  public class RenameWindow : UIWindow
  {
    [SerializeField]
    private TMP_InputField nameInput;

    public event OnConfirmedHandler OnConfirmed;

    public void setName(string name)
    {
      if (string.IsNullOrEmpty(name))
        return;
      nameInput.text = name;
    }

    public void close() => windowFrame.close();

    public void confirm()
    {
      if (OnConfirmed != null)
        OnConfirmed(nameInput.text);
      close();
    }

    public delegate void OnConfirmedHandler(string name);
  }
}
