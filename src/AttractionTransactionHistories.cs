/*
 * Keeps monthly revenue and expense totals for an attraction, serialized with protobuf; each
 * amount goes to the current month's entry, which sorts it by sign.
 */
using ProtoBuf;

public class AttractionTransactionHistories : TransactionHistories<AttractionTransactionHistories.HistoryEntry>
{
    protected override HistoryEntry createNewTransactionHistoryInstance(int month, int year)
    {
        return new HistoryEntry(month, year);
    }

    public void addTransaction(float amount)
    {
       getCurrentEntry().addTransaction(amount);
    }

    [ProtoContract]
    public class HistoryEntry : BaseHistoryEntry
    {
        [ProtoMember(4)] public double totalRevenue;
        [ProtoMember(5)] public double totalExpenses;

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
        /// Expenses are stored as negative values, so adding the two gives profit: revenue 100 plus
        /// expenses -30 yields 70.
        /// </summary>
        public double totalProfit => totalRevenue + totalExpenses;

        public void addTransaction(float amount)
        {
            // Zero falls into the expense branch and leaves totalExpenses unchanged.
            if (amount > 0)
            {
                totalRevenue += amount;
            }
            else
            {
                totalExpenses += amount;
            }
        }
    }
}
