using ProtoBuf;

/// <summary>
/// One month of a transaction history. Field numbers 1 to 3 belong to this base entry; the
/// subclasses of the histories start at 4.
/// </summary>
[ProtoContract]
[ProtoInclude(10, typeof(AttractionTransactionHistories.HistoryEntry))]
[ProtoInclude(11, typeof(ShopTransactionHistories.HistoryEntry))]
public abstract class BaseHistoryEntry
{
    [ProtoMember(1)] public int month;
    [ProtoMember(2)] public int year;

    protected BaseHistoryEntry(int month, int year)
    {
        this.month = month;
        this.year = year;
    }

    /// <summary>
    /// Protobuf Serialization Constructor
    /// </summary>
    protected BaseHistoryEntry()
    {
    }

    public bool isMonth(int month, int year)
    {
        return this.month == month && this.year == year;
    }
}
