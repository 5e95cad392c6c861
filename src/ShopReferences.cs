/*
 * Holds the scene references one shop needs and fills them in the editor by walking the direct
 * children of this object and matching each child's exact name. Each recognized name maps to one
 * field or list. Some targets are read from nested objects by child index or by a path lookup, so
 * the expected child names and order matter. Children with other names are ignored, and list
 * entries keep the order of the children they came from.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopReferences : MonoBehaviour
{
    [Header("Logic")]
    public Transform shopCameraPoint;
    public Transform storageCameraPoint;

    public Transform shopEntrancePoint;
    public CashPoint shopCash;
    public QuestPoint shopQuest;
    public Transform shopExit;
    public Transform shopHelperStartPoint;
    public Chest shopHelperChest;
    public ShopEntranceDoor shopEntranceDoor;

    public List<Showcase> shopShowcases;
    public List<TargetPoint> queuePoints;
    public List<TargetPoint> queueQuestPoints;
    public List<TargetPoint> interestPoints;
    public List<DecorativeSlot> shopDecorativeSlots;

    public List<Chest> shopChests;
    public Chest salesBox;

    [Header("Spawners")]
    public Transform bedSpawnPoint;
    public Transform cashMachineSpawnPoint;

    [Header("Misc")]
    public SpriteDepthOrderRender cashTableOrderer;

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset from the inspector.
    /// Matching uses exact string equality on child names, so renaming a child in the hierarchy
    /// silently leaves its field unassigned.
    /// </summary>
    void Reset()
    {
        foreach (Transform child in transform)
        {
            if (child.name == "ShopEntrancePoint")
            {
                shopEntrancePoint = child;
            }
            else if (child.name == "CameraPoints")
            {
                // The first child of CameraPoints becomes the shop camera and the second the
                // storage camera, so swapping those children in the hierarchy swaps the two views.
                shopCameraPoint = child.GetChild(0);
                storageCameraPoint = child.GetChild(1);
            }
            else if (child.name == "Storage")
            {
                foreach (Transform g in child)
                {
                    if (g.name == "HelperChest")
                    {
                        shopHelperChest = g.GetComponent<Chest>();
                    } else
                    {
                        // Every Storage child other than HelperChest goes into shopChests. A child
                        // without a Chest component adds a null entry, because GetComponent
                        // returns null.
                        shopChests.Add(g.GetComponent<Chest>());
                    }
                }
            }
            else if (child.name == "SalesBox")
            {
                // The chest is taken from SalesBox's first child, not from SalesBox itself.
                salesBox = child.GetChild(0).GetComponent<Chest>();
            }
            else if (child.name == "CashPoint")
            {
                // The slash path makes Find look for a child named Logic and then its child Cash.
                // If either is missing, Find returns null and GetComponent throws.
                shopCash = child.Find("Logic/Cash").GetComponent<CashPoint>();
            }
            else if (child.name == "QuestPoint")
            {
                shopQuest = child.Find("Stool").GetComponent<QuestPoint>();
            }
            else if (child.name == "InterestPoints")
            {
                foreach (Transform p in child)
                {
                    interestPoints.Add(p.GetComponent<TargetPoint>());
                }
            }
            else if (child.name == "QueuePoints")
            {
                foreach (Transform p in child)
                {
                    queuePoints.Add(p.GetComponent<TargetPoint>());
                }
            }
            else if (child.name == "QuestQueuePoints")
            {
                foreach (Transform p in child)
                {
                    queueQuestPoints.Add(p.GetComponent<TargetPoint>());
                }
            }
            else if (child.name == "VisitorSpawnPoint")
            {
                // The exit reference is the VisitorSpawnPoint child, so visitors leave at the
                // point named for spawning.
                shopExit = child;
            }
            else if (child.name == "Shop_Door")
            {
                // The child name contains a space and must match exactly.
                shopEntranceDoor = child.Find("LevelDoor _Down").GetComponent<ShopEntranceDoor>();
            }
            else if (child.name == "Showcases")
            {
                foreach (Transform t in child)
                {
                    shopShowcases.Add(t.GetComponent<Showcase>());
                }
            }
        }
    }
}
