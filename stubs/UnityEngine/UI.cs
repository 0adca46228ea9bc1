// Stand-in for the Unity engine (UnityEngine.UI): the game only names the namespace; nothing of it is used.
// Not Unity's code.
namespace UnityEngine.UI
{
    internal static class Namespace
    {
    }
}
