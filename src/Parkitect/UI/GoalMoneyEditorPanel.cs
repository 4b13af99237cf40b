/*
 * Binds a float input field to an editable money value. Awake fetches the field's float validator
 * and subscribes to it, and setObject relies on that validator to copy the target's bounds, then
 * sets the step and shows the current value. Each validated entry is written back to the target.
 */
using UnityEngine;

namespace Parkitect.UI
{
  public class GoalMoneyEditorPanel : UIEntry<IEditable>
  {
    [SerializeField]
    private UIUnitInputField unitInputField;
    private InputFieldValidatorFloat inputFieldValidator;

    private IEditableMoney money => getObject() as IEditableMoney;

    public override void setObject(IEditable editable)
    {
      base.setObject(editable);
      inputFieldValidator.minValue = money.minValue;
      inputFieldValidator.maxValue = money.maxValue;
      unitInputField.changeAmount = money.changeAmount;
      unitInputField.setValue(money.value);
    }

    private void onValueChanged(float newValue) => money.value = newValue;

    private void Awake()
    {
      inputFieldValidator = unitInputField.GetComponent<InputFieldValidatorFloat>();
      inputFieldValidator.onValueSet.AddListener(new UnityEngine.Events.UnityAction<float>(onValueChanged));
    }
  }
}
