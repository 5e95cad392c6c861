/*
 * Consuming adds a child object to the hero with a SpeedPotionEffect that raises speed by
 * speedFactor for effectTime seconds, then plays the potion sound.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
public class SpeedPotion : MonoBehaviour
{
    [Header("Speed Potion")]
    public float speedFactor;
    public float effectTime;
    public void Consume()
    {
        GameObject buffObj = HeroMerchant.Instance.gameObject.AddChild("SpeedPotionEffect");
        SpeedPotionEffect buff = buffObj.AddComponent<SpeedPotionEffect>();
        buff.Init(speedFactor, effectTime);
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
    }
}
