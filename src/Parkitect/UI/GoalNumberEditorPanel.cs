/*
 * Binds an integer input field to an editable number. Awake fetches the field's integer validator
 * and subscribes to it. setObject uses that validator to apply the target's bounds, then shows the
 * value and sets the step. Each validated entry is written back to the target.
 */
using UnityEngine;

namespace Parkitect.UI
{
  public class GoalNumberEditorPanel : UIEntry<IEditable>
  {
    [SerializeField]
    private UIUnitInputField unitInputField;
    private InputFieldValidatorInteger inputFieldValidator;

    private IEditableNumber number => getObject() as IEditableNumber;

    public override void setObject(IEditable editable)
    {
      base.setObject(editable);
      inputFieldValidator.minValue = number.minValue;
      inputFieldValidator.maxValue = number.maxValue;
      unitInputField.setValue(number.value);
      unitInputField.changeAmount = number.changeAmount;
    }

    private void onValueChanged(int newValue) => number.value = newValue;

    private void Awake()
    {
      inputFieldValidator = unitInputField.GetComponent<InputFieldValidatorInteger>();
      inputFieldValidator.onValueSet.AddListener(new UnityEngine.Events.UnityAction<int>(onValueChanged));
    }
  }
}
