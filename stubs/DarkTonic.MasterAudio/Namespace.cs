// Stand-in for the MasterAudio library: the game's files only name its namespace in a using directive and
// call nothing in it, so this holds the namespace and nothing else.
namespace DarkTonic.MasterAudio
{
    internal static class NamespaceHolder
    {
    }
}
