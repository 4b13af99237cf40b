/// <summary>
/// Buildable object with no members of its own; its attributes mark its position and rotation for
/// serialization.
/// </summary>
[SerializedPosition]
[SerializedRotation]
public class Structure : BuildableObject {
}
