/*
 * Holds a chest together with a target point; it has no behaviour of its own.
 */
using UnityEngine;

public class ChestVisitorSlot
{

    public TargetPoint target;
    public Chest chest;

}
