/*
 * Shows a fading health bar above an enemy. Init must be called first: it subscribes
 * OnHealthChanged to the enemy stats, sets up the slider, picks the icon by dungeon level and
 * champion status, and hides the bar. Each later health change refreshes the slider, animates the
 * damage overlay and schedules a fade-out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using EvsaLin;
public class EnemyHealthBar : MonoBehaviour
{
    private Enemy _enemy;
    private float _maxHealth;
    private float _health;
    public CanvasGroup group;
    public Slider slider;
    public Image sliderImage;
    public Image sliderDamage;
    public Image image;
    public List<Image> levelDots;
    public List<Sprite> normalEnemySprites;
    public List<Sprite> championEnemySprites;
    private Tweener animPos;
    private Tweener animScale;
    private Tweener fade;
    public void Init(Enemy enemy)
    {
        _enemy = enemy;
        _enemy.enemyStats.OnHealthChanged += OnHealthChanged;
        _maxHealth = _enemy.enemyStats.maxHealth;
        _health = _maxHealth;
        SpriteRenderer oSr = enemy.enemySprite;

        // Places the bar above the sprite at 0.4 of its height plus 6, e.g. 22 for a height of 40;
        // it uses 24 when there is no sprite.
        transform.localPosition = new Vector3(0, oSr != null ? 0.4f * (oSr.bounds.size.y) + 6f : 24, 0);
        group.alpha = 0f;
        slider.maxValue = _maxHealth;
        slider.interactable = false;
        slider.value = _health;
        image.sprite = _enemy.enemyStats.isChampion ? championEnemySprites[DungeonManager.Instance.level] : normalEnemySprites[DungeonManager.Instance.level];
        // One dot per level plus one for champions, so a level 2 champion enables 4 dots.
        int levelDotsNumber = DungeonManager.Instance.level + 1 + (_enemy.enemyStats.isChampion ? 1 : 0);
        for (int i = 0; i < levelDots.Count; i++)
        {
            levelDots[i].enabled = i < levelDotsNumber;
        }
    }
    private void OnHealthChanged(float health)
    {
        _maxHealth = _enemy.enemyStats.maxHealth;
        _health = Mathf.Max(0, health);
        if (_enemy.enemyStats.CurrentHealth > 0)
        {
            ShowHealthBar(_enemy.enemyStats.CurrentHealth > health);
        }
    }
    private void ShowHealthBar(bool isDecrease)
    {
        if (isDecrease || _enemy.showHealthBarAtStart)
        {
            // Killing the pending fade keeps the bar visible while health keeps changing.
            fade.Kill();
            slider.maxValue = _maxHealth;
            slider.value = _health;
            sliderDamage.rectTransform.DOLocalMove(sliderImage.rectTransform.localPosition, 0.5f).SetDelay(0.5f);
            // After a half-second delay the overlay shrinks to the remaining fraction, e.g. 30 of
            // 120 scales it to 0.25.
            sliderDamage.rectTransform.DOScaleX(_health / _maxHealth, 0.5f).SetDelay(0.5f);
            group.alpha = 1;
            HideHealthBar(isDecrease);
        }
    }
    private void HideHealthBar(bool isDecrease)
    {
        fade = DOTween.To(() => group.alpha, value => group.alpha = value, 0, 0.25f).SetDelay(isDecrease ? 0.75f : 2.65f);
    }
}
