/*
 * On the first visit to the current dungeon room, places a random number of cages at random
 * non-overlapping spots inside a rectangle sized from the room floor, then scatters randomly
 * chosen items just below those cages. Start builds the area and reserves a square at the room's
 * secret rope. Each cage then goes through Spawn, which draws positions from RandomArea and checks
 * them against the spawnedAreas list that Start and Spawn both add to. Item names come from a
 * constants table, indexed by the dungeon's culture.
 */
using System.Collections.Generic;
using UnityEngine;

public class AbandonedItemsGenerator : MonoBehaviour
{
    public GameObject cagePrefab;

    private DungeonRoom room;

    public int minCages = 2;

    public int maxCages = 3;

    public int minItems = 3;

    public int maxItems = 6;

    List<Rect> spawnedAreas = new List<Rect>();

    /// <summary>
    /// Default area, replaced in Start only when the room has not been visited.
    /// </summary>
    Rect spawnArea = new Rect(-242, -134, 484, 268);

    void Start()
    {
        if (room == null)
        {
            room = DungeonManager.Instance.currentDungeonRoom;

            if (!room.hasBeenVisited)
            {
                // The area is 80% of the floor width and 60% of its height; with a 600x400 floor
                // that is 480x240.
                spawnArea = new Rect(room.roomFloorWidth * -0.5f, room.roomFloorHeight * -0.5f, room.roomFloorWidth * 0.8f, room.roomFloorHeight * 0.6f);

                // Re-centring on zero makes the area symmetric around the generator's local
                // origin, so the 480x240 example spans x -240..240 and y -120..120.
                spawnArea.center = Vector2.zero;

                Rect cageRect = new Rect(0, 0, 50, 50);

                // Reserves a 50-unit square at the rope's position so no cage is placed over it.
                spawnedAreas.Add(new Rect(room.GetComponentInChildren<DungeonRoomSecretRope>().transform.position, Vector2.one * 50));

                // The integer Random.Range excludes its upper bound, so the +1 makes maxCages
                // reachable (2 or 3 with the defaults).
                int cageNum = Random.Range(minCages, maxCages + 1);

                List<GameObject> cages = new List<GameObject>();
                for (int i = 0; i < cageNum; i++)
                {
                    GameObject cage = GameObject.Instantiate(cagePrefab);

                    Spawn(cage, cageRect);
                    cages.Add(cage);

                    // Mirrors each cage horizontally with roughly even odds.
                    cage.transform.localScale = new Vector3((Random.Range(0f, 1f) > 0.5f ? 1 : -1), 1, 1);
                }

                List<string> itemKeys = new List<string>(Constants.GetString2DArray("abandonedItemsRoomItems")[(int)DungeonManager.Instance.culture]);

                int itemsNum = Random.Range(minItems, maxItems + 1);

                for (int i = 0; i < itemsNum; i++)
                {
                    // Keys are drawn with replacement, so the same item can appear more than once.
                    string randomItemKey = itemKeys.GetRandom();

                    ItemStack stack = ItemStack.Create(ItemDatabase.GetItemByName(randomItemKey));

                    stack.Show();
                    stack.pickOnWalk.CanPick = true;

                    stack.transform.parent = transform;

                    // Each item lands 50 units below a random cage, jittered by up to 16 units.
                    stack.transform.position = cages.GetRandom().transform.position + Vector3.down * 50 + (Vector3)Random.insideUnitCircle * 16;
                }
            }
        }
    }

    /// <summary>
    /// Tries up to 100 random positions until one overlaps no recorded rect; if every try collides,
    /// the last position is kept and recorded anyway. The object is then centred on the rect,
    /// because a rect's position is its minimum corner.
    /// </summary>
    void Spawn(GameObject spawnedObject, Rect spawnedObjectArea)
    {
        spawnedObject.transform.SetParent(transform);

        bool valid = false;

        int tryNum = 0;

        while (!valid && tryNum < 100)
        {
            tryNum++;
            spawnedObjectArea.position = RandomArea(spawnedObjectArea);
            valid = true;
            for (int i = 0; i < spawnedAreas.Count; i++)
            {
                if (spawnedAreas[i].Intersect(spawnedObjectArea))
                {
                    valid = false;
                    break;
                }
            }
        }

        spawnedAreas.Add(spawnedObjectArea);

        spawnedObject.transform.localPosition = spawnedObjectArea.position + spawnedObjectArea.size * 0.5f;
    }

    /// <summary>
    /// Keeps the whole rect inside spawnArea; for x -240..240 and a width of 50, the corner x falls
    /// in -240..190.
    /// </summary>
    Vector2 RandomArea(Rect rect)
    {
        return new Vector2(Random.Range(spawnArea.xMin, spawnArea.xMax - rect.width), Random.Range(spawnArea.yMin, spawnArea.yMax - rect.height));
    }
}
