using System;
using Xunit;

public class ModTests
{
    public class OldMod : IMod
    {
        public string Name => Identifier;
        public string Description => "";
        public string Identifier { get; set; }
        public void onEnabled() { }
        public void onDisabled() { }
    }

    /// <summary>
    /// Old mods are added through the obsolete overload, each with the empty folder path: a second one is refused and
    /// leaves no entry in the mod list.
    /// </summary>
    [Fact]
    public void SecondLegacyModOnTheSameFolderLeavesNoEntry()
    {
        ModManager.Instance.addMod(new OldMod { Identifier = "first" });
        try
        {
            Assert.ThrowsAny<ArgumentException>(() => ModManager.Instance.addMod(new OldMod { Identifier = "second" }));
            Assert.DoesNotContain(ModManager.Instance.getModEntries(), entry => entry.mod.getIdentifier() == "second");
        }
        finally
        {
            ModManager.Instance.removeMod("");
        }
    }
}
