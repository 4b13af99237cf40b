/*
 * Serializes one month's finances with protobuf: running sums per transaction type, plus
 * end-of-month balance, population and rating snapshots. A static table maps SHOPS, RIDES, PARK
 * and OTHER to their transaction types. getTransactionsForGroup turns a group into keys and yields
 * each key's sum. Revenue, expenses and profit add up the positive, negative or all of those
 * values. OVERALL and OPERATING are built from the keys actually recorded rather than from the
 * table.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

[ProtoContract]
public class MonthlyTransactions
{
	/// <summary>
	/// Built once for all instances. OPERATING and OVERALL have no entry and are handled separately
	/// in getTransactionsForGroup.
	/// </summary>
	private static Dictionary<Group, List<Transaction>> groupTransactionMappings;

	static MonthlyTransactions()
	{
		groupTransactionMappings = new Dictionary<Group, List<Transaction>>(GroupComparer.Instance);
		groupTransactionMappings.Add(Group.SHOPS, new List<Transaction>() {
			Transaction.FOOD, Transaction.SOUVENIR, Transaction.SHOP_ADMISSION, Transaction.SUPPLIES
		});
		groupTransactionMappings.Add(Group.RIDES, new List<Transaction>() { Transaction.RIDE_ADMISSION, Transaction.RIDE_MAINTENANCE });
		groupTransactionMappings.Add(Group.PARK, new List<Transaction>() {
			Transaction.PARK_ADMISSION, Transaction.WAGES, Transaction.LOAN_FEES, Transaction.STAFF_TRAINING, Transaction.RESEARCH, Transaction.BUILDING_MAINTENANCE
		});
		groupTransactionMappings.Add(Group.OTHER, new List<Transaction>() {
			Transaction.CONSTRUCTION, Transaction.LOAN, Transaction.LAND, Transaction.ADVERTISING, Transaction.REWARD
		});
	}

	public enum Group
	{
		SHOPS,
		RIDES,
		PARK,
		OPERATING, //all except OTHER
		OTHER,
		OVERALL //= all
	};

	public enum Transaction
	{
		FOOD,
		SOUVENIR,
		SUPPLIES,
		PARK_ADMISSION,
		SHOP_ADMISSION,
		RIDE_ADMISSION,
		CONSTRUCTION,
		WAGES,
		LAND,
		RIDE_MAINTENANCE,
		LOAN,
		LOAN_FEES,
		ADVERTISING,
		RESEARCH,
		REWARD,
		BUILDING_MAINTENANCE,
		STAFF_TRAINING
	}

	/// <summary>
	/// Custom comparer for the Transaction enum, fixes extreme memory allocations caused by Dictionarys
	/// </summary>
	public class TransactionComparer : IEqualityComparer<Transaction>
	{
		public static readonly TransactionComparer Instance = new TransactionComparer();

		public bool Equals(Transaction x, Transaction y)
		{
			return x == y;
		}

		public int GetHashCode(Transaction obj)
		{
			return (int) obj;
		}
	};

	/// <summary>
	/// Custom comparer for the Group enum, fixes extreme memory allocations caused by Dictionarys
	/// </summary>
	public class GroupComparer : IEqualityComparer<Group>
	{
		public static readonly GroupComparer Instance = new GroupComparer();

		public bool Equals(Group x, Group y)
		{
			return x == y;
		}

		public int GetHashCode(Group obj)
		{
			return (int) obj;
		}
	};

	/// <summary>
	/// These numbers are the serialized field tags and do not follow declaration order. Changing
	/// them would break reading saved data.
	/// </summary>
	[ProtoMember(1)]
	public int month { get; private set; }

	[ProtoMember(2)]
	public int year { get; private set; }

	[ProtoMember(3)]
	public double endOfMonthBalance = 0;

	/// <summary>
	/// Holds a key only for types that have received at least one transaction.
	/// </summary>
	[ProtoMember(4)]
	private Dictionary<Transaction, float> transactions = new Dictionary<Transaction, float>();

	[ProtoMember(5)]
	public int endOfMonthParkPopulation = 0;

	[ProtoMember(7)]
	public float endOfMonthRatingPriceSatisfaction = 0;

	[ProtoMember(8)]
	public float endOfMonthRatingExperiences = 0;

	[ProtoMember(15)]
	public float endOfMonthRatingDecoration = 0;

	[ProtoMember(9)]
	public float endOfMonthRatingCleanliness = 0;

	[ProtoMember(10)]
	public float endOfMonthRatingHappiness = 0;

	[ProtoMember(12)]
	public float endOfMonthRatingTiredness = 0;

	[ProtoMember(13)]
	public float endOfMonthRatingHunger = 0;

	[ProtoMember(14)]
	public float endOfMonthRatingThirst = 0;

	[ProtoMember(11)]
	public float endOfMonthRatingOverall = 0;

	/// <summary>
	/// The parameterless constructor is used when deserializing.
	/// </summary>
	public MonthlyTransactions()
	{
	}

	public MonthlyTransactions(int month, int year) : this()
	{
		this.month = month;
		this.year = year;
	}

	public void addTransaction(Transaction type, float value)
	{
		// The first value for a type starts from 0. Example: adding FOOD 5 and then FOOD -2 leaves
		// 3.
		if (!transactions.ContainsKey(type))
		{
			transactions.Add(type, 0);
		}

		transactions[type] += value;
	}

	public float getSum(Transaction type)
	{
		// An unrecorded type reads as 0 without creating a key.
		if (!transactions.ContainsKey(type))
			return 0;
		return transactions[type];
	}

	public IEnumerable<TransactionValue> getTransactionsForGroup(Group? group)
	{
		IEnumerable<Transaction> transactionKeys;
		if (group!= null && group == Group.OVERALL)
		{
			// OVERALL covers only the types recorded this month.
			transactionKeys = transactions.Keys;
		} else if (group!= null && group == Group.OPERATING)
		{
			// Example: recorded FOOD, LOAN and WAGES yield FOOD and WAGES, because LOAN belongs to
			// OTHER.
			var relevantTransactionKeys = new List<Transaction>(transactions.Keys);
			foreach (var transactionKey in groupTransactionMappings[Group.OTHER])
			{
				relevantTransactionKeys.Remove(transactionKey);
			}
			transactionKeys = relevantTransactionKeys;
		}
		else
		{
			// A fixed group yields every mapped type, including unrecorded ones with value 0.
			transactionKeys = groupTransactionMappings[(Group)group];
		}

		// This is a lazy iterator, so the group is resolved again on every enumeration.
		foreach (var key in transactionKeys)
		{
			yield return new TransactionValue
			{
				transaction = key,
				value = getSum(key)
			};
		}
	}

	/// <summary>
	/// Returns the first match. Null comes back when the type is not in the group's key set, and
	/// for OVERALL or OPERATING that means not recorded.
	/// </summary>
	public TransactionValue? getTransactionForTransactionType(Group group, Transaction transactionType)
	{
		foreach (var transaction in getTransactionsForGroup(group))
		{
			if (transaction.transaction == transactionType)
			{
				return transaction;
			}
		}

		return null;
	}

	public float getRevenue(Group group)
	{
		float sum = 0;
		foreach (var transactionValue in getTransactionsForGroup(group))
		{
			// Example: FOOD 120 and SUPPLIES -40 give revenue 120, expenses -40 and profit 80.
			if (transactionValue.value > 0)
			{
				sum += transactionValue.value;
			}
		}

		return sum;
	}

	public float getExpenses(Group group)
	{
		float sum = 0;
		foreach (var transactionValue in getTransactionsForGroup(group))
		{
			if (transactionValue.value < 0)
			{
				// Expenses come back as a negative sum.
				sum += transactionValue.value;
			}
		}

		return sum;
	}

	public float getProfit()
	{
		return getProfit(Group.OVERALL);
	}

	public float getOperatingProfit() //Profit without Banking
	{
		return getProfit(Group.OPERATING); //this is not ideal but still faster than building a new List and removing the Transactions
	}

	public float getProfit(Group group)
	{
		// Net sum of all values in the group, so expenses lower it.
		float sum = 0;
		foreach (var t in getTransactionsForGroup(group))
		{
			sum += t.value;
		}

		return sum;
	}
}
