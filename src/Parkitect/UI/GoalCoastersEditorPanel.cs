/*
 * Edits a coasters goal: how many coasters are needed, a minimum rating and which rating option
 * applies. setObject copies the goal's values into the input field, slider and dropdown, and each
 * control's handler writes straight back into the goal. The coaster count arrives through the
 * integer validator's onValueSet event, which Awake hooks up.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
  public class GoalCoastersEditorPanel : UIEntry<IEditable>
  {
    [SerializeField]
    private UIUnitInputField coasterCountInputField;
    private InputFieldValidatorInteger inputFieldValidator;
    [SerializeField]
    private Slider ratingSlider;
    [SerializeField]
    private TextMeshProUGUI ratingValueLabel;
    [SerializeField]
    private TMP_Dropdown ratingTypeDropdown;

    private CoastersGoal coastersGoal => getObject() as CoastersGoal;

    public override void setObject(IEditable editable)
    {
      base.setObject(editable);
      coasterCountInputField.setValue((float) coastersGoal.coasterCount);
      ratingSlider.normalizedValue = coastersGoal.minimumRatingValue;
      updateRatingUI();
      ratingTypeDropdown.ClearOptions();
      ratingTypeDropdown.AddOptions(new System.Collections.Generic.List<string>(coastersGoal.getOptions()));
      ratingTypeDropdown.value = coastersGoal.optionIndex;
    }

    /// <summary>
    /// The rating is stored as a 0 to 1 fraction and shown as a whole number out of 100; for
    /// example, 0.657 becomes 65.7 and rounds to 66.
    /// </summary>
    private void updateRatingUI() => ratingValueLabel.text = TextUtility.formatNumber((long) Mathf.RoundToInt(coastersGoal.minimumRatingValue * 100f));

    private void onCoasterCountValueChanged(int newValue) => coastersGoal.coasterCount = (int) newValue;

    public void onRatingTypeValueChanged(int newIndex) => coastersGoal.optionIndex = newIndex;

    public void onRatingValueChanged(float newValue)
    {
      // Ignores its argument and reads the slider's normalized value, so the stored rating stays a
      // 0 to 1 fraction whatever range the slider uses.
      coastersGoal.minimumRatingValue = ratingSlider.normalizedValue;
      updateRatingUI();
    }

    private void Awake()
    {
      inputFieldValidator = coasterCountInputField.GetComponent<InputFieldValidatorInteger>();
      inputFieldValidator.onValueSet.AddListener(new UnityEngine.Events.UnityAction<int>(onCoasterCountValueChanged));
    }
  }
}
