using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    /// <summary>
    /// Search field: every change of its text filters the lists (IFilterable) under the same root.
    /// </summary>
    public class UIFilterBox : MonoBehaviour
    {
        [SerializeField] private TMP_InputField inputField;

        private readonly WordFilter wordFilter = new WordFilter();

        private void Awake()
        {
            inputField.onValueChanged.AddListener(applyFilter);
        }

        public void clear()
        {
            inputField.text = string.Empty;
            applyFilter(string.Empty);
        }

        private void applyFilter(string text)
        {
            wordFilter.filterString = text?.Trim();
            foreach (IFilterable filterable in transform.root.GetComponentsInChildren<IFilterable>())
                filterable.filter(wordFilter);
        }
    }
}
