/*
 * Shows a dungeon-entry banner: a scroll slides up, plays a culture-specific sprite animation, and
 * shows the localized dungeon or boss title and the floor numeral. It then plays the animation
 * backward, slides away and disables the panel. Enable schedules the whole timeline at once with
 * DOTween delays derived from appearLength and idleLength, so no per-frame state is kept. Boss
 * banners leave the title on screen until a HideDungeonWelcomeScrollOnBossDeath overload slides it
 * away.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DarkTonic.MasterAudio;
using EvsaLin.Languages.I2;

public class DungeonWelcomeScroll : Panel
{
    [Header("DungeonWelcomeScroll")]
    public float appearLength;
    public float idleLength;

    [Header("Animation References")]
    public List<Sprite> golemScrollAnimation;
    public List<Sprite> forestScrollAnimation;
    public List<Sprite> desertScrollAnimation;
    public List<Sprite> technologyScrollAnimation;
    public List<Sprite> uknownScrollAnimation;

    [Header("References")]
    public Image imageFade;
    public Image imageScroll;
    public Image imagePointLeft;
    public Image imagePointRight;
    public Text textDungeon;
    public Text textFloor;
    public AnimationCurve curve;
    public AnimationCurve reverseCurve;


    /// <summary>
    /// Sets the title, floor text, fade and point images to transparent white so that Enable's
    /// fades start from invisible.
    /// </summary>
    private void Start()
    {
        Color32 c = new Color32(255, 255, 255, 0);
        textDungeon.color = c;
        textFloor.color = c;
        imageFade.color = c;
        imagePointLeft.color = c;
        imagePointRight.color = c;
    }

    /// <summary>
    /// The title key and sprite list come from the culture. Merchant leaves both empty, so no
    /// sprite tween runs and the title is blank. Any value not listed falls through to the Golem
    /// case.
    /// </summary>
    public void Enable(ItemMaster.Culture culture, int level, bool isBoss = false)
    {
        base.Enable();

        imageScroll.enabled = false;
        List<Sprite> animation = null;
        string key = string.Empty;

        switch (culture)
        {
            case ItemMaster.Culture.Merchant:
                break;
            case ItemMaster.Culture.Golem:
            default:
                animation = golemScrollAnimation;
                key = Localization.Get("GUI/" + (!isBoss ? "SCROLL_GOLEM_DUNGEON" : "SCROLL_GOLEM_KING"));
                break;
            case ItemMaster.Culture.Forest:
                animation = forestScrollAnimation;
                key = Localization.Get("GUI/" + (!isBoss ? "SCROLL_FOREST_DUNGEON" : "SCROLL_CARNIVOROUS_MUTAE"));
                break;
            case ItemMaster.Culture.Desert:
                animation = desertScrollAnimation;
                key = Localization.Get("GUI/" + (!isBoss ? "SCROLL_DESERT_DUNGEON" : "SCROLL_DESERT_BOSS"));
                break;
            case ItemMaster.Culture.Tech:
                animation = technologyScrollAnimation;
                key = Localization.Get("GUI/" + (!isBoss ? "SCROLL_TECHNOLOGY_DUNGEON" : "SCROLL_TECHNOLOGY_BOSS"));
                break;
            case ItemMaster.Culture.Unknown:
                animation = uknownScrollAnimation;
                key = Localization.Get("GUI/" + (!isBoss ? "SCROLL_UKNOWN_DUNGEON" : "SCROLL_UKNOWN_BOSS"));
                break;
        }

        // Only regular floors start the dungeon playlist, 0.45 seconds in.
        if (!isBoss)
            DOVirtual.DelayedCall(0.45f, () => PlaylistManager.Instance.StartDungeonPlaylist(level, culture));
        
        // Killing the title's running tweens first keeps an earlier banner's fades or slides from
        // fighting this one.
        textDungeon.DOKill();
        textDungeon.rectTransform.DOKill();
        imageFade.DOFade(1, appearLength).OnStart(() => MasterAudio.PlaySound("gui_dungeon_scroll"));
        imageScroll.rectTransform.DOAnchorPosY(55, appearLength).SetEase(curve);
        textDungeon.rectTransform.DOAnchorPosY(55, appearLength).SetEase(curve);

        // The scroll image stays hidden until 80% of the slide-in, when the forward sprite
        // animation begins.
        DOVirtual.DelayedCall(appearLength * 0.8f, () => imageScroll.enabled = true);
        if (animation != null)
            imageScroll.DOSprite(animation, 12).SetSpeedBased().SetDelay(appearLength * 0.8f);

        textDungeon.DOFade(1, 1).SetDelay(appearLength);
        textFloor.DOFade(1, 1).SetDelay(appearLength + 0.2f);
        imagePointLeft.DOFade(1, 1).SetDelay(appearLength + 0.2f);
        imagePointRight.DOFade(1, 1).SetDelay(appearLength + 0.2f);
        textDungeon.text = key;
        // The floor number is the level plus one as a Roman numeral, so level 0 shows I. Bosses
        // get no floor line.
        textFloor.text = (!isBoss ? Localization.Get("GUI/SCROLL_FLOOR ") + GetRomanNumber(level + 1) : string.Empty);
        textFloor.gameObject.SetActive(!isBoss);

        // Reversing the list in place lets the closing tween play the frames backward. The second
        // Reverse below restores the serialized order for the next call.
        animation?.Reverse();
        if (animation != null)
            imageScroll.DOSprite(animation, 12).SetSpeedBased().SetDelay(appearLength + idleLength).OnStart(() => MasterAudio.PlaySound("gui_dungeon_scroll"));
        textFloor.DOFade(0, 1).SetDelay(appearLength + idleLength);
        imagePointLeft.DOFade(0, 1).SetDelay(appearLength + idleLength);
        imagePointRight.DOFade(0, 1).SetDelay(appearLength + idleLength);

        // Timeline example: with appearLength 1 and idleLength 2, the backward animation starts at
        // 3 s, the slide-down at 3.7 s, and the fade-out and Disable at 5 s.
        imageScroll.rectTransform.DOAnchorPosY(-imageScroll.rectTransform.sizeDelta.y, appearLength).SetEase(reverseCurve).SetDelay(appearLength + idleLength + 0.7f);

        // For bosses the title stays in place until a HideDungeonWelcomeScrollOnBossDeath call
        // removes it.
        if (!isBoss)
        {
            textDungeon.DOFade(0, 1).SetDelay(appearLength + idleLength);
            textDungeon.rectTransform.DOAnchorPosY(-imageScroll.rectTransform.sizeDelta.y, appearLength).SetEase(reverseCurve).SetDelay(appearLength + idleLength + 0.7f);
        }

        imageFade.DOFade(0, appearLength).SetDelay((appearLength * 2) + idleLength + 1f);

        animation?.Reverse();

        DOVirtual.DelayedCall((appearLength * 2) + idleLength + 1f, Disable);
    }

    /// <summary>
    /// Fades the title over time seconds, and after 0.7 s slides the scroll and title down by the
    /// scroll's height.
    /// </summary>
    public void HideDungeonWelcomeScrollOnBossDeath(float time)
    {
        textDungeon.DOFade(0, time);
        imageScroll.rectTransform.DOAnchorPosY(-imageScroll.rectTransform.sizeDelta.y, appearLength).SetEase(reverseCurve).SetDelay(0.7f);
        textDungeon.rectTransform.DOAnchorPosY(-imageScroll.rectTransform.sizeDelta.y, appearLength).SetEase(reverseCurve).SetDelay(0.7f);
    }

    /// <summary>
    /// This overload waits appearLength plus idleLength before fading and moving the title, while
    /// the scroll slides after only 0.7 s.
    /// </summary>
    public void HideDungeonWelcomeScrollOnBossDeath()
    {
        textDungeon.DOFade(0, 1).SetDelay(appearLength + idleLength);
        imageScroll.rectTransform.DOAnchorPosY(-imageScroll.rectTransform.sizeDelta.y, appearLength).SetEase(reverseCurve).SetDelay(0.7f);
        textDungeon.rectTransform.DOAnchorPosY(-imageScroll.rectTransform.sizeDelta.y, appearLength).SetEase(reverseCurve).SetDelay(appearLength + idleLength + 0.7f);
    }

    public override void Disable()
    {
        base.Disable();
    }

    /// <summary>
    /// Maps only 1 to 3. Any other value, such as level 3 giving 4, returns an empty string.
    /// </summary>
    private string GetRomanNumber(int v)
    {
        switch (v)
        {
            case 1:
                return "I";
            case 2:
                return "II";
            case 3:
                return "III";
        }

        return string.Empty;
    }
}
