// The start's builder of the "Town" scene: the points the hero is placed on when the town loads and the
// holders the shop code finds by name; the shop, the village and the town's HUD come from their parts.
using UnityEngine;

namespace Start
{
    public static partial class Scenes
    {
        static void BuildTown()
        {
            // Where the hero starts in the town (from the main menu), where he comes out of the dungeon's
            // portal, and where the emblem's portal back to the dungeon opens.
            new GameObject("InitialPosition").tag = "InitialPosition";
            new GameObject("PortalInitialPosition").tag = "PortalInitialPosition";
            new GameObject("EmblemPortalPosition");

            AddTownHud();
            AddShop();
            AddTownStory();
        }
    }
}
