/*
 * Enemy subclass for destructible obstacles; on death it may rebuild the PolyNav map and then
 * disables its navigation agent.
 */
using UnityEngine;

public class BreakableObject : Enemy
{
    public string prefabName;
    public bool regeneratePolynavOnDestroy = true;
    void Start()
    {
        Init(prefabName);
        Awake();
        enemyStats.OnDeath += BreakableDeath;
    }

    void BreakableDeath()
    {
        if (regeneratePolynavOnDestroy)
        {
            PolyNav2D.current.GenerateMap();
        }

        navAgent.enabled = false;
    }
}
