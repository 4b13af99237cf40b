/*
 * Edits a goal date as a month dropdown plus a year field, and orders the controls to follow the
 * localized "{0}, Year {1}" pattern. setObject detaches both listeners, refills the months and
 * shows the target's month and year, then reattaches the listeners, so loading does not write
 * back. After that, a change to either control rebuilds the whole date from both.
 */
using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
  public class GoalDateEditorPanel : UIEntry<IEditable>
  {
    [SerializeField]
    private TMP_Dropdown monthDropdown;
    [SerializeField]
    private TextMeshProUGUI yearLabel;
    [SerializeField]
    private UIUnitInputField yearInputField;
    private InputFieldValidatorInteger inputFieldValidator;

    private IEditableDate date => getObject() as IEditableDate;

    public override void setObject(IEditable editable)
    {
      base.setObject(editable);
      inputFieldValidator = yearInputField.GetComponent<InputFieldValidatorInteger>();
      inputFieldValidator.onValueSet.RemoveAllListeners();
      monthDropdown.onValueChanged.RemoveAllListeners();
      monthDropdown.ClearOptions();
      for (int month = 1; month <= 12; ++month)
        monthDropdown.options.Add(new TMP_Dropdown.OptionData(Calendar.getMonthName(month)));
      monthDropdown.value = Calendar.getMonth(date.value) - 1;
      monthDropdown.RefreshShownValue();
      yearInputField.setValue((float) Calendar.getYear(date.value));
      inputFieldValidator.onValueSet.AddListener(new UnityEngine.Events.UnityAction<int>(onValueChanged));
      monthDropdown.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<int>(onValueChanged));
      string text = I18N.GetString("{0}, Year {1}");
      int monthPosition = text.IndexOf("{0}");
      // Finds the first word character that is not a digit, which marks where the localized year
      // word sits; the lookbehind rejects the digit just matched inside "{0}". With no such
      // character the match fails and its Index is 0.
      int yearLabelPosition = Regex.Match(text, "[\\w\\p{Lo}](?<![0-9])").Index;
      int yearPosition = text.IndexOf("{1}");
      int[] array = new int[3] { monthPosition, yearLabelPosition, yearPosition };
      Array.Sort(array);
      // Placing the three controls by ascending text position makes their sibling order follow the
      // translation's word order.
      int siblingIndex = 0;
      foreach (int position in array)
      {
        if (position == monthPosition)
          monthDropdown.transform.SetSiblingIndex(siblingIndex);
        else if (position == yearLabelPosition)
          yearLabel.transform.SetSiblingIndex(siblingIndex);
        else if (position == yearPosition)
          yearInputField.transform.SetSiblingIndex(siblingIndex);
        ++siblingIndex;
      }
    }

    private void onValueChanged(int newValue)
    {
      int month = monthDropdown.value;
      int year = (int) yearInputField.getValue();
      // Encodes 300 units per month and 3600 per year, with a zero-based month and a one-based
      // year: month index 2 in year 3 gives 600 + 7200 = 7800.
      date.value = month * 300 + (year - 1) * 12 * 300;
    }
  }
}
