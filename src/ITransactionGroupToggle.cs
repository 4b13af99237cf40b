/// <summary>
/// Lets callers toggle monthly transaction groups, ask whether one is open, and get changes through
/// a settable handler.
/// </summary>
public delegate void GroupToggledHandler(MonthlyTransactions.Group group, bool enabled);

public interface ITransactionGroupToggle
{
	GroupToggledHandler OnGroupToggled { get; set; }

	bool showToggles { get; }

	void toggleGroup(MonthlyTransactions.Group group, bool enabled);

	bool isOpen(MonthlyTransactions.Group group);
}
