using System;

/// <summary>
/// A command that each machine runs as soon as it arrives, outside the synchronized order
/// (cursors, chat...).
/// </summary>
[Serializable]
public abstract class ImmediateCommand : AbstractCommand
{
}
