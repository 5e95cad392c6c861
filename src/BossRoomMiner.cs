/*
 * Places the six-unit boss room on the cave map kept by CaveGenerator. Init samples the positions
 * of existing miners until one has a clear footprint directly above it. If none is clear,
 * ConsumeMovement digs single rooms northward, one per step, until the footprint is clear.
 * CreateBossRoom then links the room's bottom-centre unit to the room below, registers every unit
 * and kills the miner. Init reads generator.miners, so other miners must exist first.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossRoomMiner : Miner
{
    public BossCaveRoom bossRoom;
    public List<Miner> positionsToCheck;

    public override void Init(CaveGenerator generator)
    {
        base.Init(generator);
        positionsToCheck = generator.miners; // pasa una referencia
        bossRoom = new BossCaveRoom();
        // Each candidate is removed once checked, so the loop stops at the first clear spot or
        // when none remain; in that case the miner stays alive at the last candidate and
        // ConsumeMovement continues from there.
        while (positionsToCheck.Count > 0)
        {
            int rand = Random.Range(0,positionsToCheck.Count-1);
            currentPosition = positionsToCheck[rand].currentPosition;
            bool free = true;
            for (int i = 0; i < bossRoom.units.Count; ++i)
            {
                // The footprint starts one cell above the miner: a miner at (4,2) needs cells x
                // 3..5, y 3..4 free.
                var chpos = currentPosition + Vector2.up + bossRoom.units[i].localPos;
                if (generator.usedRoomUnits.ContainsKey(chpos))
                {
                    free = false;
                    break;
                }
            }
            positionsToCheck.RemoveAt(rand);
            if (free)
            {
                CreateBossRoom();
                break;
            }
        }
    }

    #region ConsumeMovement
    public override void ConsumeMovement()
    {
        base.ConsumeMovement();
        bool free = true;
        for (int i = 0; i < bossRoom.units.Count; ++i)
        {
            var chpos = currentPosition + Vector2.up + bossRoom.units[i].localPos;
            if (generator.usedRoomUnits.ContainsKey(chpos))
            {
                free = false;
                break;
            }
        }
        if (!free)
        {
            // Blocked footprint: add one room straight north, linked both ways to the room under
            // the miner, and step into it so the next call tests one row higher.
            var direction = Vector2.up;
            var r = new SingleCaveRoom();
            r.position = currentPosition + direction;
            bool connectionsValid = true;
            if (generator.usedRoomUnits.ContainsKey(currentPosition))
            {
                var u = generator.usedRoomUnits[currentPosition];
                connectionsValid = connectionsValid && u.Connect(direction, r);
                if (connectionsValid)
                {
                    connectionsValid = r.units[0].Connect(-direction, u.room);
                }
                if (connectionsValid)
                {
                    r.pathFromInit = new List<Vector2>(u.room.pathFromInit);
                    r.pathFromInit.Add(currentPosition);
                }
            }
            if (connectionsValid)
            {
                currentPosition += direction;
                generator.AddRoom(r);
            }
        }
        else
        {
            CreateBossRoom();
        }
    }
    #endregion


    private void CreateBossRoom()
    {
        var pos = currentPosition + Vector2.up;
        bossRoom.position = pos;
        foreach (var u in bossRoom.units)
        {
            if(u.localPos == Vector2.zero)
            {
                // usedRoomUnits must already hold currentPosition here, or the indexer throws
                // KeyNotFoundException.
                u.Connect(-Vector2.up, generator.usedRoomUnits[currentPosition].room);
                generator.usedRoomUnits[currentPosition].Connect(Vector2.up, bossRoom);
                bossRoom.pathFromInit = new List<Vector2>(generator.usedRoomUnits[currentPosition].room.pathFromInit);
                bossRoom.pathFromInit.Add(currentPosition);
            }
            generator.usedRoomUnits[pos + u.localPos] = u;
        }
        // Boss units are registered in usedRoomUnits, so later miners see those cells as occupied.
        generator.rooms.Add(bossRoom);
        Die();
    }
}
