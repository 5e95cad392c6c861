/*
 * Serializable set of integer stat changes, held by each enchantment recipe.
 */
using UnityEngine;

[System.Serializable]
public class StatsModificator
{
    public int health;
    public int strength;
    public int armor;
    public int speed;
    public int intelligence;

    public StatsModificator()
    {

    }
}
