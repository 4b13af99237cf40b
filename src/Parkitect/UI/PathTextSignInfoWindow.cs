/*
 * Info window for a path text sign, with the text, six no-entry toggles and a symbol panel that
 * inserts characters at the caret. User edits become commands sent to the command controller. The
 * sign's change events refresh the field and toggles without notifying, so those refreshes issue
 * no new commands. The window subscribes to the sign in setObject and unsubscribes in OnDisable.
 * LateUpdate tracks the caret while the field has focus and restores a stored caret after the
 * field is reactivated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
  public class PathTextSignInfoWindow : ObjectInfoWindow<PathTextSign>
  {
    [SerializeField]
    private InputField textInput;
    [SerializeField]
    private Toggle noEntryForGuestsToggle;
    [SerializeField]
    private Toggle noEntryForJanitorsToggle;
    [SerializeField]
    private Toggle noEntryForHaulersToggle;
    [SerializeField]
    private Toggle noEntryForMechanicsToggle;
    [SerializeField]
    private Toggle noEntryForSecurityToggle;
    [SerializeField]
    private Toggle noEntryForEntertainersToggle;
    [SerializeField]
    private TextSymbolsPanel symbolPanel;
    /// <summary>
    /// Set when a caret position should be restored; LateUpdate consumes it only once the field
    /// reports focus.
    /// </summary>
    private bool updateCursorPosition = false;
    /// <summary>
    /// Last caret position seen while the field had focus; insertSymbol inserts at this index.
    /// </summary>
    private int caretPosition;
    /// <summary>
    /// Cached copies of the sign's six flags. The toggle handlers compare against them to skip
    /// calls that change nothing, and sendChangeEntryCommand sends all six together.
    /// </summary>
    private bool isNoEntryForGuests;
    private bool isNoEntryForJanitors;
    private bool isNoEntryForHaulers;
    private bool isNoEntryForMechanics;
    private bool isNoEntryForSecurity;
    private bool isNoEntryForEntertainers;

    public override void setObject(PathTextSign pathTextSign)
    {
      base.setObject(pathTextSign);
      // A null or empty sign text leaves the field's current contents in place.
      if (!string.IsNullOrEmpty(pathTextSign.text))
        textInput.text = pathTextSign.text;
      loadEntryState();
      symbolPanel.pathTextSignInfoWindow = this;
      pathTextSign.OnSignEntryChanged += new PathTextSign.OnSignEntryChangedHandler(onSignEntryChanged);
      pathTextSign.OnSignTextChanged += new PathTextSign.OnSignTextChangedHandler(onSignTextChanged);
    }

    protected override void OnDisable()
    {
      base.OnDisable();
      getObject().OnSignEntryChanged -= new PathTextSign.OnSignEntryChangedHandler(onSignEntryChanged);
      getObject().OnSignTextChanged -= new PathTextSign.OnSignTextChangedHandler(onSignTextChanged);
    }

    private void loadEntryState()
    {
      isNoEntryForGuests = getObject().isNoEntryForGuests;
      noEntryForGuestsToggle.SetIsOnWithoutNotify(isNoEntryForGuests);
      isNoEntryForJanitors = getObject().isNoEntryForJanitors;
      noEntryForJanitorsToggle.SetIsOnWithoutNotify(isNoEntryForJanitors);
      isNoEntryForHaulers = getObject().isNoEntryForHaulers;
      noEntryForHaulersToggle.SetIsOnWithoutNotify(isNoEntryForHaulers);
      isNoEntryForMechanics = getObject().isNoEntryForMechanics;
      noEntryForMechanicsToggle.SetIsOnWithoutNotify(isNoEntryForMechanics);
      isNoEntryForSecurity = getObject().isNoEntryForSecurity;
      noEntryForSecurityToggle.SetIsOnWithoutNotify(isNoEntryForSecurity);
      isNoEntryForEntertainers = getObject().isNoEntryForEntertainers;
      noEntryForEntertainersToggle.SetIsOnWithoutNotify(isNoEntryForEntertainers);
    }

    private void onSignEntryChanged() => loadEntryState();

    private void onSignTextChanged() => textInput.SetTextWithoutNotify(getObject().text);

    protected override List<Renderer> getRenderersToHighlight() => getObject().getRenderersToHighlight();

    private void LateUpdate()
    {
      // Without focus, neither the restore nor the tracking runs, so caretPosition keeps the last
      // value seen while focused.
      if (!textInput.isFocused)
        return;
      if (updateCursorPosition)
      {
        updateCursorPosition = false;
        // Anchor, focus and caret all get the same index, so no text is selected.
        textInput.selectionAnchorPosition = caretPosition;
        textInput.selectionFocusPosition = caretPosition;
        textInput.caretPosition = caretPosition;
      }
      caretPosition = textInput.caretPosition;
    }

    private void sendChangeEntryCommand()
    {
      CommandController.Instance.addCommand(new PathTextSignChangeEntryCommand(getObject(), isNoEntryForGuests, isNoEntryForJanitors, isNoEntryForHaulers, isNoEntryForMechanics, isNoEntryForSecurity, isNoEntryForEntertainers));
      // Besides queuing the command, this updates the sign's text and color at once from the same
      // six flags.
      getObject().setTextFromEntryFlags(isNoEntryForGuests, isNoEntryForJanitors, isNoEntryForHaulers, isNoEntryForMechanics, isNoEntryForSecurity, isNoEntryForEntertainers);
      getObject().updateSignColor(isNoEntryForGuests, isNoEntryForJanitors, isNoEntryForHaulers, isNoEntryForMechanics, isNoEntryForSecurity, isNoEntryForEntertainers);
    }

    public void onTextChanged(string text)
    {
      // Equal text is skipped, so giving the field the sign's current text does not queue a
      // redundant command.
      if (text == getObject().text)
        return;
      CommandController.Instance.addCommand(new PathTextSignChangeTextCommand(getObject(), text));
    }

    public void onNoEntryForGuestsChanged(bool noEntry)
    {
      // Ignores calls that match the cached flag, such as a toggle reporting a state it already
      // has; the other five handlers follow the same pattern.
      if (isNoEntryForGuests == noEntry)
        return;
      isNoEntryForGuests = noEntry;
      sendChangeEntryCommand();
    }

    public void onNoEntryForJanitorsChanged(bool noEntry)
    {
      if (isNoEntryForJanitors == noEntry)
        return;
      isNoEntryForJanitors = noEntry;
      sendChangeEntryCommand();
    }

    public void onNoEntryForHaulersChanged(bool noEntry)
    {
      if (isNoEntryForHaulers == noEntry)
        return;
      isNoEntryForHaulers = noEntry;
      sendChangeEntryCommand();
    }

    public void onNoEntryForMechanicsChanged(bool noEntry)
    {
      if (isNoEntryForMechanics == noEntry)
        return;
      isNoEntryForMechanics = noEntry;
      sendChangeEntryCommand();
    }

    public void onNoEntryForSecurityChanged(bool noEntry)
    {
      if (isNoEntryForSecurity == noEntry)
        return;
      isNoEntryForSecurity = noEntry;
      sendChangeEntryCommand();
    }

    public void onNoEntryForEntertainersChanged(bool noEntry)
    {
      if (isNoEntryForEntertainers == noEntry)
        return;
      isNoEntryForEntertainers = noEntry;
      sendChangeEntryCommand();
    }

    public void onToggleSymbolPanel()
    {
      symbolPanel.gameObject.SetActive(!symbolPanel.gameObject.activeSelf);
      setCaretPosition();
    }

    public void insertSymbol(string symbol)
    {
      // Example: text "ABC" with the caret at 1 and symbol "XY" becomes "AXYBC", and the caret
      // moves to 3.
      textInput.text = textInput.text.Insert(caretPosition, symbol);
      caretPosition += symbol.Length;
      setCaretPosition();
    }

    public void setCaretPosition()
    {
      // Refocuses the field and leaves the caret restore to the next LateUpdate that sees the
      // field focused.
      textInput.ActivateInputField();
      updateCursorPosition = true;
    }
  }
}
