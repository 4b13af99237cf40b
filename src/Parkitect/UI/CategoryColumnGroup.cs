/*
 * Shows one transaction group as a header with an expandable list of category names. Its open
 * state is read from, and reported back to, the owning ITransactionGroupToggle.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class CategoryColumnGroup : MonoBehaviour
	{
		[SerializeField] private TMP_Text headerText;
		[SerializeField] private Toggle toggle;
		[SerializeField] private Image toggleArrow;
		[SerializeField] private RectTransform categories;

		public ITransactionGroupToggle transactionGroupToggle;

		private MonthlyTransactions.Group group;

		public void setTransactionGroup(MonthlyTransactions transactions, MonthlyTransactions.Group group)
		{
			this.group = group;
			headerText.text = GameController.Instance.park.parkInfo.getTransactionGroupName(group);

			// OVERALL and OPERATING are summary rows, so they get no category rows here and no
			// toggle below.
			if (group != MonthlyTransactions.Group.OVERALL && group != MonthlyTransactions.Group.OPERATING)
			{
				foreach (TransactionValue v in transactions.getTransactionsForGroup(group))
				{
					CategoryColumnCategory categoryContainer = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.categoryColumnCategoryGO, categories.transform, false);
					categoryContainer.text.text = GameController.Instance.park.parkInfo.getTransactionName(v.transaction);
				}
			}

			// Unlike toggleCategories, this call dereferences transactionGroupToggle without a
			// null check, so the owner must be set first. toggleCategories then reports the same
			// state back to the owner.
			this.toggleCategories(transactionGroupToggle.isOpen(group));
			
			//hide empty pseudo-summary entries (can never be toggled)
			if (group == MonthlyTransactions.Group.OVERALL || group == MonthlyTransactions.Group.OPERATING)
				toggle.gameObject.SetActive(false);

			if (group == MonthlyTransactions.Group.OPERATING)
			{
				gameObject.AddComponent<UITag>().tagString = "FinanceColumnOperating";
			}
			
			// The owner can hide the toggles of every group.
			if (!transactionGroupToggle.showToggles)
				toggle.gameObject.SetActive(false);
		}

		/// <summary>
		/// When expanded, the arrow sits at 0°, the categories are shown and the bottom padding is
		/// 16. When collapsed, the arrow is rotated 90° about z, the categories are hidden and the
		/// padding is 4.
		/// </summary>
		public void toggleCategories(bool enabled)
		{
			this.toggle.isOn = enabled;
			
			Vector3 transform = Vector3.zero;
			if (!enabled)
				transform = new Vector3(0, 0, 90);
			toggleArrow.transform.eulerAngles = transform;
			
			this.categories.gameObject.SetActive(enabled);
			GetComponent<VerticalLayoutGroup>().padding.bottom =  enabled ? 16 : 4;
			
			if (transactionGroupToggle != null)
				transactionGroupToggle.toggleGroup(group, enabled);
		}
	}
}
