// Stand-in for the UnityEngine.SceneManagement namespace (Unity is not part of this build): the program imports it and uses nothing in it.
namespace UnityEngine.SceneManagement {
    internal static class SceneManagementNamespace {
    }
}
