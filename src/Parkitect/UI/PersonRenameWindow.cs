/*
 * Dialog with first name, nickname and last name fields. setName pre-fills them. confirm raises
 * OnConfirmed with all three texts, if any handler is attached, and then closes; close alone
 * raises nothing.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
  public class PersonRenameWindow : UIWindow
  {
    [SerializeField]
    private TMP_InputField firstNameInput;
    [SerializeField]
    private TMP_InputField nicknameInput;
    [SerializeField]
    private TMP_InputField lastNameInput;

    public event OnConfirmedHandler OnConfirmed;

    public void setName(string firstName, string nickname, string lastName)
    {
      firstNameInput.text = firstName;
      nicknameInput.text = nickname;
      lastNameInput.text = lastName;
    }

    public void close() => windowFrame.close();

    public void confirm()
    {
      if (OnConfirmed != null)
        OnConfirmed(firstNameInput.text, nicknameInput.text, lastNameInput.text);
      close();
    }

    public delegate void OnConfirmedHandler(string firstName, string nickname, string lastName);
  }
}
