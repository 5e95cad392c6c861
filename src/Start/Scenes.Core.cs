// The start's builders of the "Managers" and "MainMenu" scenes.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    public static partial class Scenes
    {
        static partial void RegisterCore()
        {
            SceneManager.RegisterBuilder("Managers", BuildManagers);
        }

        static void BuildManagers()
        {
            AddManagersHud();
        }
    }
}
