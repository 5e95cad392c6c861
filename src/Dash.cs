/*
 * Pushes the hero the way he faces, intangible and with a trail, then after dashDuration restores
 * his default mode and reports the end. Start and end are reported through the Ability component
 * on the same object.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The dash ability: the hero rushes the way he faces, passing over holes, for dashDuration. Ability hands the use
/// on by SendMessage("UseAbility").
/// </summary>
public class Dash : MonoBehaviour
{
    public float dashForce = 600f;
    public float dashDuration = 0.3f;

    public void UseAbility()
    {
        Ability ability = GetComponent<Ability>();
        HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;

        ability.SendAbilityUseStart();
        controller.SetIntangibleMode(1);
        controller.EnableAbilityTrail();
        controller.AddForce(GetDirection(controller.heroDirection) * dashForce);

        // The false argument makes the delay follow Time.timeScale, so a slowed game lengthens the
        // dash.
        DOVirtual.DelayedCall(dashDuration, () =>
        {
            controller.SetDefaultMode();
            controller.DisableAbilityTrail();
            // Unity's null check skips the end report if the Ability was destroyed during the
            // dash.
            if (ability)
            {
                ability.SendAbilityUseEnd();
            }
        }, false);
    }

    private static Vector2 GetDirection(HeroMerchantController.Direction direction)
    {
        switch (direction)
        {
            case HeroMerchantController.Direction.Left:
                return Vector2.left;
            case HeroMerchantController.Direction.Right:
                return Vector2.right;
            case HeroMerchantController.Direction.Back:
                return Vector2.up;
            // Any facing other than left, right or back dashes downward.
            default:
                return Vector2.down;
        }
    }
}
