/*
 * Consuming adds a child object to the hero carrying an InvulneravilityPotionEffect that lasts
 * effectTime seconds, then plays the potion sound.
 */
using UnityEngine;
public class InvulneravilityPotion : MonoBehaviour
{
    private static bool applied = false;
    [Header("Invulneravility Potion")]
    public float effectTime;
    public void Consume()
    {
        GameObject buffObj = HeroMerchant.Instance.gameObject.AddChild("InvulneravilityPotionEffect");
        InvulneravilityPotionEffect buff = buffObj.AddComponent<InvulneravilityPotionEffect>();
        buff.Init(effectTime);
        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
    }
}
