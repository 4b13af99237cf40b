/*
 * Records whether one track option can be used, either as a plain flag or as a list of reasons
 * against it; merge folds in another record's unavailability.
 */
using System.Collections.Generic;

public struct TrackOptionAvailability
{
    private List<string> notAvailableReasons;

    private bool isUnavailable;

    public bool isAvailable
    {
        get
        {
            // Available only when the flag is clear and no reasons are listed, so adding a reason
            // alone makes the option unavailable.
            return !isUnavailable && (notAvailableReasons == null || !(notAvailableReasons.Count > 0));
        }
        set
        {
            isUnavailable = !value;
            // Setting true also clears the reasons; struct copies share the same list, so they see
            // the clear too.
            if (!isUnavailable && notAvailableReasons != null)
                notAvailableReasons.Clear();
        }
    }


    public void addNotAvailableReason(string reason)
    {
        if (this.notAvailableReasons == null)
            this.notAvailableReasons = new List<string>();
        if (this.notAvailableReasons.Contains(reason))
            return;
        this.notAvailableReasons.Add(reason);
    }

    public TrackOptionAvailability merge(TrackOptionAvailability other)
    {
        if (!other.isAvailable)
        {
            isUnavailable = other.isUnavailable;
            if (other.notAvailableReasons != null)
            {
                if (notAvailableReasons == null)
                    notAvailableReasons = new List<string>();
                // Reasons are appended without the duplicate check that addNotAvailableReason
                // applies.
                notAvailableReasons.AddRange(other.notAvailableReasons);
            }
        }

        return this;
    }

    public List<string> getNotAvailableReasons()
    {
        // Returns the live list, or null if no reason was ever added.
        return notAvailableReasons;
    }
}
