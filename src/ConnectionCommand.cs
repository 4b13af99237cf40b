using System;

/// <summary>
/// A command about the connection itself (joining, challenges, kicks...), run as soon as it
/// arrives.
/// </summary>
[Serializable]
public abstract class ConnectionCommand : AbstractCommand
{
}
