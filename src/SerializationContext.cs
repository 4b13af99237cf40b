using System;

/// <summary>
/// What is being written or read: a savegame, a blueprint, a scenario, the park sent to a joining
/// player... Members and objects check it to decide what belongs in the file, and header holds the
/// file's header once it has been read.
/// </summary>
public class SerializationContext
{
    [Flags]
    public enum Context
    {
        Undefined = 0,
        Savegame = 1,
        Blueprint = 2,
        Scenario = 4,
        Multiplayer = 8,
        /// <summary>A save the player asked for.</summary>
        Save = 16,
        /// <summary>A savegame loaded from this computer's disk.</summary>
        LocalSave = 32,
        /// <summary>A savegame loaded to be played on, such as a campaign park.</summary>
        NORMAL_LOAD = 64
    }

    public Context context { get; private set; }

    /// <summary>
    /// Until a file's header has been read, data counts as written by this version of the game.
    /// </summary>
    public FileHeader header = new FileHeader { savegameVersion = GameController.savegameVersion };

    public SerializationContext(Context context)
    {
        // Everything but a blueprint is stored as a savegame, whatever the caller names as its
        // origin.
        if ((context & Context.Blueprint) == 0)
        {
            context |= Context.Savegame;
        }

        this.context = context;
    }

    /// <summary>
    /// True when every flag of the given context is set, for example isContext(Context.Scenario)
    /// while saving a scenario.
    /// </summary>
    public bool isContext(Context context)
    {
        return context != Context.Undefined && (this.context & context) == context;
    }
}
