/*
 * Owns the shared cave map: usedRoomUnits maps each grid cell to its unit, rooms lists every room,
 * and minPos, maxPos and size track the bounds. Init must run first, then the caller steps the
 * miners with IterateMinners until areMinersAlive is false.
 */
using System.Collections.Generic;
using UnityEngine;

public class CaveGenerator
{
    public Dictionary<Vector2, CaveRoomUnit> usedRoomUnits;
    public List<CaveRoom> rooms;
    public Vector2 size;
    public Vector2 maxPos, minPos;
    public List<Miner> miners;
    private List<Miner> newMiners;

    public void Init()
    {
        var t0 = Time.realtimeSinceStartup;
        usedRoomUnits = new Dictionary<Vector2, CaveRoomUnit>();
        rooms = new List<CaveRoom>();
        miners = new List<Miner>();
        newMiners = new List<Miner>();
        areMinersAlive = true;
    }

    public bool areMinersAlive { get; private set; }

    public void IterateMinners()
    {
        int count = 0 ;
        foreach(var m in miners)
        {
            if(!m.isDead)
            {
                m.ConsumeMovement();
                ++count;
            }
        }
        // Miners added through AddMiner during the loop above wait in newMiners and join here,
        // because adding to miners while it is enumerated throws InvalidOperationException.
        foreach(var m in newMiners)
        {
            ++count;
            miners.Add(m);
        }
        newMiners.Clear();
        // A miner that died during this step still counted, so the flag drops only on the step
        // after the last miner dies.
        areMinersAlive = count > 0;
    }

    public void KillAllMiners()
    {
        foreach(var m in miners)
        {
            m.isDead = true;
        }
        newMiners.Clear();
    }

    public Miner CreateMiner(Miner miner)
    {
        miner.Init(this);
        miners.Add(miner);
        return miner;
    }

    public Miner AddMiner(Miner miner)
    {
        miner.Init(this);
        newMiners.Add(miner);
        return miner;
    }

    public void AddRoom(CaveRoom room)
    {
        rooms.Add(room);
        foreach(var u in room.units)
        {
            Vector2 pos = room.position + u.localPos;
            // Bounds start at (0,0) on a new generator, so they include the origin: a first unit
            // at (3,-2) gives maxPos (3,0), minPos (0,-2), size (3,2).
            if(pos.x > maxPos.x)
            {
                maxPos.x = pos.x;
            }
            if(pos.y > maxPos.y)
            {
                maxPos.y = pos.y;
            }
            if(pos.x < minPos.x)
            {
                minPos.x = pos.x;
            }
            if(pos.y < minPos.y)
            {
                minPos.y = pos.y;
            }
            size = maxPos - minPos;
            usedRoomUnits[pos] = u;
        }
    }
}
