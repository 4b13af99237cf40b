/*
 * Contract for UIListPanel entries: exposes the entry's transform and GameObject, and accepts a
 * list object and its owning panel.
 */
using UnityEngine;

namespace Parkitect.UI;

public interface IUIListPanelEntry
{
  RectTransform rectTransform { get; }

  GameObject gameObject { get; }

  void setObject(object listObject);

  void setListPanel(UIListPanel listPanel);
}
