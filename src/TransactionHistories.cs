using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

/// <summary>
/// Per-month history entries of one object, oldest first. The last entry is always the month in
/// progress: reading the histories first adds an entry for every month that passed since the last
/// one, so months without transactions show up as empty entries. Saved as Base64 protobuf because
/// the value map takes plain values.
/// </summary>
public abstract class TransactionHistories<T> : SerializedRawObject where T : BaseHistoryEntry
{
    private List<T> histories = new List<T>();

    protected abstract T createNewTransactionHistoryInstance(int month, int year);

    public T getCurrentEntry()
    {
        int month = Calendar.getMonth();
        int year = Calendar.getYear();
        if (histories.Count == 0)
        {
            histories.Add(createNewTransactionHistoryInstance(month, year));
        }

        // Fills the gap month by month up to the current one.
        T last = histories[histories.Count - 1];
        while (last.year * 12 + last.month < year * 12 + month)
        {
            int nextMonth = last.month % 12 + 1;
            last = createNewTransactionHistoryInstance(nextMonth, nextMonth == 1 ? last.year + 1 : last.year);
            histories.Add(last);
        }

        return last;
    }

    public ReadOnlyCollection<T> getHistories()
    {
        getCurrentEntry();
        return histories.AsReadOnly();
    }

    /// <summary>
    /// The stored list as it is, without adding the current month.
    /// </summary>
    public List<T> getHistoriesINTERNAL()
    {
        return histories;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        using (MemoryStream stream = new MemoryStream())
        {
            ProtoBuf.Serializer.Serialize(stream, histories);
            values.Add("histories", Convert.ToBase64String(stream.ToArray()));
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        if (values.TryGetValue("histories", out object value) && value is string base64)
        {
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(base64)))
            {
                histories = ProtoBuf.Serializer.Deserialize<List<T>>(stream) ?? new List<T>();
            }
        }
    }
}
