/*
 * Random-walk cave digger: each step it either dies, possibly leaving two successors on its cell,
 * or tries to carve a single room in its direction and move into it. Turns never pick the exact
 * reverse direction, and the chance of turning grows with each straight move. Cells that already
 * hold a room are walked through.
 */
using System.Collections.Generic;
using UnityEngine;

public class CommonRoomMiner : Miner
{
    public static List<Vector2> directions = new List<Vector2>()
    {
        Vector2.right, Vector2.up, Vector2.left, Vector2.down
    };
    public static float changeDirectionProb = .1f;
    public static float deadProb = .12f;
    public static float currentChangeDirectionProbIncremment = 4;

    private int sameDirectionMoves;
    public Vector2 direction;

    #region ConsumeMovement
    private void CreateNormalRoom()
    {
        // Turn chance is 0.4 × sameDirectionMoves: 0 on a new miner's first call, then 0.4, 0.8
        // and 1.2, so the third call after a turn always turns.
        if (Random.Range(0.0f, 1.0f) < changeDirectionProb * sameDirectionMoves * currentChangeDirectionProbIncremment)
        {
            ChooseDirection();
            sameDirectionMoves = 0;
        }
        ++sameDirectionMoves;
        // Check if there is no room already there
        if (!generator.usedRoomUnits.ContainsKey(currentPosition + direction))
        {
            // Check if no existem 3 salas vecinas
            int contiguousRooms = 0;
            if (generator.usedRoomUnits.ContainsKey(currentPosition + direction + Vector2.up))
                ++contiguousRooms;
            if (generator.usedRoomUnits.ContainsKey(currentPosition + direction + Vector2.down))
                ++contiguousRooms;
            if (generator.usedRoomUnits.ContainsKey(currentPosition + direction + Vector2.right))
                ++contiguousRooms;
            if (generator.usedRoomUnits.ContainsKey(currentPosition + direction + Vector2.left))
                ++contiguousRooms;
            // When the miner's own cell is registered it counts here, so the room is refused if
            // two other cells around the target are taken.
            if (contiguousRooms < 3)
            {
                // Create room
                var r = new SingleCaveRoom();
                r.position = currentPosition + direction;
                bool connectionsValid = true;
                if (generator.usedRoomUnits.ContainsKey(currentPosition))
                {
                    var u = generator.usedRoomUnits[currentPosition];
                    // The new unit links back first, then the miner's unit forward; if either side
                    // is blocked the room is dropped and a new direction chosen.
                    connectionsValid = connectionsValid && r.units[0].Connect(-direction, u.room);
                    if(connectionsValid)
                    {
                        connectionsValid = connectionsValid && u.Connect(direction, r);
                    }
                    if(connectionsValid)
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
                else
                {
                    ChooseDirection();
                }
            }
            else
            {
                ChooseDirection();
            }
        }
        else if(generator.usedRoomUnits[currentPosition+direction].room != null)
        {
            currentPosition += direction;
        }
        else
        {
            ChooseDirection();
        }
    }

    private void SpawnMiners()
    {
        // free stays true only when all four neighbours are occupied; then the miner dies without
        // successors.
        bool free = true;
        for (int i = 0; i < directions.Count; ++i)
        {
            if (!generator.usedRoomUnits.ContainsKey(currentPosition + directions[i]))
            {
                free = false;
                break;
            }
        }
        if (!free)
        {
            for(int i = 0; i < 2; ++i)
            {
                var newMiner = new CommonRoomMiner();
                // AddMiner runs Init, which calls ChooseDirection, so this direction only decides
                // which reverse the successor avoids.
                newMiner.currentPosition = currentPosition;
                newMiner.direction = direction;
                generator.AddMiner(newMiner);
            }
        }
        Die();
    }

    private void ChooseDirection()
    {
        int preDir = directions.IndexOf(-direction); // best index to avoid
        // A new miner's direction is zero, not in the list, so all four are equally likely; with
        // direction up, index 3 is excluded and next 0..2 gives right, up or left.
        int next = Random.Range(0, directions.Count);
        if (preDir >= 0)
        {
            // The exclusive bound gives 3 options; indices at or above the excluded one shift up
            // by one.
            next = Random.Range(0, directions.Count - 1);
            if (next >= preDir)
                next = (next + 1) % directions.Count;
        }
        direction = directions[next];
    }

    #endregion

    public override void Init(CaveGenerator generator)
    {
        base.Init(generator);
        ChooseDirection();
    }

    public override void ConsumeMovement()
    {
        if (!isDead)
        {
            float rand = Random.Range(0.0f, 1.0f);
            // generator.miners keeps dead miners as well, so they count toward the cap of 200.
            if (rand < deadProb && generator.miners.Count < 200)
            {
                SpawnMiners();
            }
            else
            {
                CreateNormalRoom();
            }
        }
    }
}
