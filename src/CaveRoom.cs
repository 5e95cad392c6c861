/*
 * A room is a set of grid units at its position plus each unit's localPos; each unit links to the
 * room beyond each side, and pathFromInit lists the cells leading to the room.
 */
using System.Collections.Generic;
using UnityEngine;

public class CaveRoom
{
    public Vector2 position;
    public List<CaveRoomUnit> units { get; protected set; }

    private int anchorIndex;

    public void AddRoomUnit(CaveRoomUnit unit)
    {
        units.Add(unit);
        unit.room = this;
    }

    public List<Vector2> pathFromInit = new List<Vector2>();

    /// <summary>
    /// Counts links over all units, so the same neighbour reached through two units counts twice.
    /// </summary>
    public int GetConnectedCount()
    {
        int connected = 0;
        foreach(var u in units)
        {
            if(u.connectedEast != null)
            {
                ++connected;
            }
            if (u.connectedNorth != null)
            {
                ++connected;
            }
            if (u.connectedSouth != null)
            {
                ++connected;
            }
            if (u.connectedWest != null)
            {
                ++connected;
            }
        }
        return connected;
    }
}

public class SingleCaveRoom : CaveRoom
{
    public SingleCaveRoom()
    {
        var u = new CaveRoomUnit();
        u.room = this;
        units = new List<CaveRoomUnit>() { u };
    }
}

public class BossCaveRoom : CaveRoom
{
    public BossCaveRoom()
    {
        units = new List<CaveRoomUnit>();
        for(int y = -1; y < 2; ++y)
        {
            for(int x = 0; x < 2; ++x)
            {
                var u = new CaveRoomUnit();
                // The Vector3 converts to Vector2, with y as the x component: offsets span x -1..1
                // and y 0..1, a 3-wide, 2-high block containing (0,0).
                u.localPos = new Vector3(y, x);
                u.room = this;
                AddRoomUnit(u);
            }
        }
    }
}
