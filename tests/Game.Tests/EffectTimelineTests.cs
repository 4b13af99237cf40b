using Xunit;

public class EffectTimelineTests
{
    /// <summary>
    /// A listener of the timeline's added and dirty events, as the effect box's editor and runner are, finds the entry
    /// just added by its uuid.
    /// </summary>
    [Fact]
    public void AddedEntryIsFoundByItsUUIDFromTheTimelinesEvents()
    {
        EffectTimeline timeline = new EffectTimeline();
        EffectEntry entry = new EffectEntry { uuid = "entry", duration = 1f };
        EffectEntry onAdded = null, onDirty = null;
        timeline.onEntryAdded += added => timeline.tryGetEntryByUUID(added.uuid, out onAdded);
        timeline.onMarkAsDirty += () => timeline.tryGetEntryByUUID(entry.uuid, out onDirty);

        timeline.addEntry(entry);

        Assert.Same(entry, onAdded);
        Assert.Same(entry, onDirty);
    }
}
