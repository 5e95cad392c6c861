/*
 * Stores a two-dimensional boolean grid on a scene object, public for other code to read and
 * write.
 */
using UnityEngine;

public class DungeonHolesInfoContainer : MonoBehaviour
{
    public bool[,] grid;

    [ContextMenu("CHECK")]
    public void CHECK()
    {
    }
}
