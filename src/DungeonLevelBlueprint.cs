using System.Collections.Generic;

/// <summary>
/// The plan of one dungeon floor, drawn from a seed before any room is made: the grid cells that hold a room,
/// which neighbours are joined by doors, the first room, the last room and the healing room. The same seed always
/// gives the same plan. Object names what a tile of a room's obstacle grid holds.
/// </summary>
public class DungeonLevelBlueprint
{
    /// <summary>
    /// Values of DungeonRoom.obstaclesGrid. HOLE is 2 and FALLING_FLOOR 8: the hero's fall and FallingFloor write
    /// those values into the grid.
    /// </summary>
    public enum Object
    {
        EMPTY = 0,
        PIT = 1,
        HOLE = 2,
        ROCK = 3,
        TELSA_GENERATOR = 4,
        RUPTURE = 5,
        SLIME = 6,
        PIT_THIN = 7,
        FALLING_FLOOR = 8,
        BLOCKED = 9
    }

    /// <summary>
    /// Door sides, in the order of DungeonRoom.roomDoors and of specialRoomIndex: north, south, west, east.
    /// </summary>
    public const int North = 0, South = 1, West = 2, East = 3;

    static readonly int[] stepX = { 0, 0, -1, 1 };
    static readonly int[] stepY = { 1, -1, 0, 0 };

    public class Cell
    {
        public int x, y;
        public int distance;                    // doors to cross from the first room
        public bool[] doors = new bool[4];      // joined to the neighbour on that side
    }

    public readonly List<Cell> cells = new List<Cell>();
    public Cell first, last, healing;
    public int seed;

    /// <summary>
    /// Grows a tree of roomCount rooms from the first one: each step joins a new room to a random room already
    /// placed, on a random free side. The first room keeps its south side free for the entrance. The last room is
    /// the one farthest from the first; the healing room is a random other room halfway or more along.
    /// </summary>
    public static DungeonLevelBlueprint Create(int seed, int roomCount)
    {
        var plan = new DungeonLevelBlueprint();
        plan.seed = seed;
        var random = new System.Random(seed);

        plan.first = new Cell();
        plan.cells.Add(plan.first);

        int tries = 0;
        while (plan.cells.Count < roomCount && tries++ < roomCount * 200)
        {
            Cell from = plan.cells[random.Next(plan.cells.Count)];
            int side = random.Next(4);
            if (from == plan.first && side == South)
                continue;
            int x = from.x + stepX[side], y = from.y + stepY[side];
            if (plan.GetCell(x, y) != null || (x == plan.first.x && y == plan.first.y - 1))
                continue;

            var cell = new Cell { x = x, y = y, distance = from.distance + 1 };
            from.doors[side] = true;
            cell.doors[Opposite(side)] = true;
            plan.cells.Add(cell);
        }

        plan.last = plan.first;
        foreach (var cell in plan.cells)
        {
            if (cell.distance > plan.last.distance)
                plan.last = cell;
        }

        var candidates = plan.cells.FindAll(c => c != plan.first && c != plan.last && c.distance * 2 >= plan.last.distance);
        if (candidates.Count > 0)
            plan.healing = candidates[random.Next(candidates.Count)];

        return plan;
    }

    public Cell GetCell(int x, int y)
    {
        return cells.Find(c => c.x == x && c.y == y);
    }

    /// <summary>
    /// A side of the cell without a door and without a room beyond it, or -1; south is tried first.
    /// </summary>
    public int GetFreeSide(Cell cell)
    {
        int[] order = { South, West, East, North };
        foreach (int side in order)
        {
            if (!cell.doors[side] && GetCell(cell.x + stepX[side], cell.y + stepY[side]) == null)
                return side;
        }
        return -1;
    }

    public static int Opposite(int side)
    {
        return side ^ 1;
    }

    public static int StepX(int side) { return stepX[side]; }
    public static int StepY(int side) { return stepY[side]; }
}
