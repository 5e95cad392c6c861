/*
 * Abstract contract for what an effect does: Effect calls Undo to reverse an Apply, OnCreate from
 * Init, OnRelease on destroy, and CopyFrom when cloning onto an item.
 */
using UnityEngine;

public abstract class EffectAction : MonoBehaviour
{
    [Header("Action")]
    public GameObject prefabEffectFX;

    public abstract void Apply();
    public abstract void Undo();
    public abstract void OnCreate();
    public abstract void OnRelease();
    public abstract bool IsEqualTo(EffectAction other);
    public abstract void CopyFrom(EffectAction other, ItemStack item);

    /// <summary>
    /// Does nothing without a prefab; the FX becomes a child of target, so it follows it.
    /// </summary>
    protected void SpawnFX(GameObject target)
    {
        if (prefabEffectFX)
        {
            var fx = Instantiate(prefabEffectFX);
            fx.transform.parent = target.transform;
            // This sets the position relative to target, placing the FX at target's origin.
            fx.transform.localPosition = Vector3.zero;
        }
    }
}
