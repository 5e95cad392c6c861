// The start's scene builders: one per scene name that the code loads. Each makes the GameObjects with the
// components that the code expects in that scene and sets only the fields that their Awake, Start and Update need.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    public static partial class Scenes
    {
        public const string First = "ReviewScreen";

        public static void Register()
        {
            SceneManager.RegisterBuilder(First, BuildReviewScreen);
            SceneManager.RegisterBuilder("Managers", BuildManagers);
        }

        static void BuildReviewScreen()
        {
            new GameObject("ReviewScreen").AddComponent<ReviewScreenBehaviour>();
        }

        static void BuildManagers()
        {
        }
    }
}
