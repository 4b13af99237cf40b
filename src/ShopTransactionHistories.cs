using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// Per-month revenue and expense records for one shop, with the revenue of each product kept
/// apart by its reference name.
/// </summary>
public class ShopTransactionHistories : TransactionHistories<ShopTransactionHistories.HistoryEntry>
{
    protected override HistoryEntry createNewTransactionHistoryInstance(int month, int year)
    {
        return new HistoryEntry(month, year);
    }

    /// <summary>
    /// key is the product's reference name for a sale, or null for an expense.
    /// </summary>
    public void addTransaction(string key, float amount)
    {
        getCurrentEntry().addTransaction(key, amount);
    }

    [ProtoContract]
    public class HistoryEntry : BaseHistoryEntry
    {
        [ProtoMember(4)] public float totalRevenue;
        [ProtoMember(5)] public float totalExpenses;
        [ProtoMember(6)] private Dictionary<string, float> sales = new Dictionary<string, float>();

        public HistoryEntry(int month, int year) : base(month, year)
        {
        }

        /// <summary>
        /// Protobuf Serialization Constructor
        /// </summary>
        public HistoryEntry()
        {
        }

        /// <summary>
        /// Expenses are stored as negative values, so adding them gives profit.
        /// </summary>
        public float totalProfit => totalRevenue + totalExpenses;

        public void addTransaction(string key, float amount)
        {
            if (amount > 0)
            {
                totalRevenue += amount;
                if (key != null)
                {
                    sales.TryGetValue(key, out float productSales);
                    sales[key] = productSales + amount;
                }
            }
            else
            {
                totalExpenses += amount;
            }
        }

        /// <summary>
        /// Revenue of the product with this reference name in this month, 0 if none was sold.
        /// </summary>
        public float getSales(string referenceName)
        {
            sales.TryGetValue(referenceName, out float productSales);
            return productSales;
        }
    }
}
