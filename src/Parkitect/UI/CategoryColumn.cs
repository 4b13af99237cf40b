/*
 * Fills the column with one collapsible group per transaction group, using the newest month to
 * decide which category rows each group lists.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class CategoryColumn : MonoBehaviour
	{
	    void Start()
	    {
		    // Last throws on an empty sequence, so at least one month of transactions must exist.
		    MonthlyTransactions displayedMonth = GameController.Instance.park.parkInfo.getMonthlyTransactions().Last();
		    
		    foreach (MonthlyTransactions.Group group in Enum.GetValues(typeof(MonthlyTransactions.Group)))
		    {
			    CategoryColumnGroup container = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.categoryColumnGroupGO, transform, false);
			    //note, this is not redundant
			    container.transactionGroupToggle = GetComponentInParent<ITransactionGroupToggle>();
			    // The toggle owner must be assigned before this call, because setTransactionGroup
			    // reads isOpen and showToggles from it.
			    container.setTransactionGroup(displayedMonth, group);
		    }
	    }
	}
}
