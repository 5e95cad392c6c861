/*
 * Consuming adds a child object to the hero with a StrengthPotionEffect that raises strength by
 * strenghtFactor for effectTime seconds, then plays the potion sound.
 */
using UnityEngine;
public class StrengthPotion : MonoBehaviour
{
    private static bool applied = false;
    [Header("Strength Potion")]
    public float strenghtFactor;
    public float effectTime;
    public void Consume()
    {
        GameObject buffObj = HeroMerchant.Instance.gameObject.AddChild("StrengthPotionEffect");
        StrengthPotionEffect buff = buffObj.AddComponent<StrengthPotionEffect>();
        buff.Init(strenghtFactor, effectTime);
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
    }
}
