/*
 * One grid cell of a room, holding for each side the linked neighbour room and a flag that forbids
 * a link on that side.
 */
using UnityEngine;

public class CaveRoomUnit
{
    public CaveRoom room; // reference
    public Vector2 localPos;
    public CaveRoom connectedNorth, connectedSouth, connectedEast, connectedWest;
    public bool blockedNorth;
    public bool blockedSouth;
    public bool blockedEast;
    public bool blockedWest;

    /// <summary>
    /// Only the sign of one axis counts, x first, so (1,1) links east; a zero vector links nothing
    /// and returns true, and a blocked side returns false leaving its link unchanged.
    /// </summary>
    public bool Connect(Vector2 v, CaveRoom room)
    {
        if(v.x != 0)
        {
            if(v.x > 0)
            {
                if(!blockedEast)
                {
                    connectedEast = room;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (!blockedWest)
                {
                    connectedWest = room;
                }
                else
                {
                    return false;
                }
            }
        }
        else if(v.y != 0)
        {
            if (v.y > 0)
            {
                if (!blockedNorth)
                {
                    connectedNorth = room;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (!blockedSouth)
                {
                    connectedSouth = room;
                }
                else
                {
                    return false;
                }
            }
        }
        return true;
    }
}
