/*
 * Shows an editable options object's choices in a dropdown, selects its current index, and stores
 * each newly chosen index. setObject clears the old options first, so the same panel can be
 * rebound to another object.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
  public class GoalOptionsEditorPanel : UIEntry<IEditable>
  {
    [SerializeField]
    private TMP_Dropdown dropdown;

    private IEditableOptions options => getObject() as IEditableOptions;

    public override void setObject(IEditable listObject)
    {
      base.setObject(listObject);
      dropdown.ClearOptions();
      dropdown.AddOptions(new System.Collections.Generic.List<string>(options.getOptions()));
      dropdown.value = options.optionIndex;
    }

    public void onValueChanged(int newIndex) => options.optionIndex = (int) newIndex;
  }
}
