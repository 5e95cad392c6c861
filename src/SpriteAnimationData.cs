/*
 * Asset holding a sprite list and a rate, which it plays as DOTween tweens on a UI Image or a
 * SpriteRenderer. Callers use the returned Tweener to control or kill playback. SetSpeedBased
 * makes DOTween treat fps as a speed rather than a duration.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(menuName = "Scriptables/SpriteAnimationData")]
public class SpriteAnimationData : ScriptableObject
{
    public List<Sprite> sprites = new List<Sprite>();
    public float fps = 1;


    #region Access
    /// <summary>
    /// When the list is not empty, shows the first sprite at once. With isOverride it writes
    /// overrideSprite and leaves sprite as it is.
    /// </summary>
    public Tweener PlayOnImage(Image target, bool isOverride = false)
    {
        if (isOverride)
        {
            if (sprites.Count > 0)
            {
                target.overrideSprite = sprites[0];
            }
            return target.DOOverrideSprite(sprites, fps).SetSpeedBased();
        }
        else
        {
            if (sprites.Count > 0)
            {
                target.sprite = sprites[0];
            }
            return target.DOSprite(sprites, fps).SetSpeedBased();
        }
    }

    public Tweener PlayOnSpriteRenderer(SpriteRenderer target)
    {
        return target.DOSprite(sprites, fps).SetSpeedBased();
    }
    #endregion

    #region Utils
    [ContextMenu("Sort")]
    public void Sort()
    {
        // Puts shorter names first and breaks ties by string comparison, so frame_2 sorts before
        // frame_10.
        sprites.Sort((Sprite x, Sprite y) =>
        {
            if (x.name.Length != y.name.Length)
            {
                return (x.name.Length > y.name.Length ? 1 : -1);
            }
            return x.name.CompareTo(y.name);
        });

    }
    #endregion
}
