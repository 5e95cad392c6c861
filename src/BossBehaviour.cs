using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the dungeon bosses. A boss sleeps until its room wakes it (StartWakeAnimation); the end of its wake
/// animation (EndedBossStartAnimation) raises OnBossEndedStartAnimation, and the end of its death animation
/// (EndedBossDieAnimation) raises OnBossDeath, which the boss room turns into the reward. Its health shows in the
/// HUD's boss bar instead of a floating bar.
/// </summary>
public class BossBehaviour : EnemyBehaviour
{
    public Action OnBossEndedStartAnimation;
    public Action OnBossDeath;

    public virtual void StartWakeAnimation()
    {
        enemyAnimator.SetTrigger("StartWakeAnimation");
        SetBossHealthBar();
    }

    public virtual void EndedBossStartAnimation()
    {
        if (OnBossEndedStartAnimation != null)
            OnBossEndedStartAnimation();
    }

    public virtual void StartMovingEnemy()
    {
        enemyState = EnemyState.PursuingPlayer;
    }

    public virtual void EndedBossDieAnimation()
    {
        HUDManager.Instance.DisableBossHealthBarAndName();
        if (OnBossDeath != null)
            OnBossDeath();
    }

    public virtual void SetBossHealthBar()
    {
        HUDManager.Instance.SetMaxBossHealth(enemy.enemyStats.maxHealth);
        HUDManager.Instance.SetBossHealth(enemy.enemyStats.CurrentHealth);
        enemy.enemyStats.OnHealthChanged -= UpdateBossHealtBar;
        enemy.enemyStats.OnHealthChanged += UpdateBossHealtBar;
    }

    public virtual void UpdateBossHealtBar(float _currentHealth)
    {
        HUDManager.Instance.SetBossHealth(Mathf.Max(0f, _currentHealth));
    }

    public void RumbleCamera()
    {
        DoScreenShakeFromEnemyAnimation();
    }

    /// <summary>
    /// A white flash over the whole screen.
    /// </summary>
    protected void FadeWhite(float duration)
    {
        GUIManager.Instance.Flash(Color.white, duration);
    }

    /// <summary>
    /// The screen fades to the given colour and stays so.
    /// </summary>
    protected void FadeOutColor(Color color, float duration)
    {
        Image fade = GUIManager.Instance.fade;
        fade.gameObject.SetActive(true);
        fade.color = new Color(color.r, color.g, color.b, 0f);
        fade.DOFade(1f, duration);
    }
}
