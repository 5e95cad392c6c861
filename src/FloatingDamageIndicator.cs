using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

public class FloatingDamageIndicator : MonoBehaviour {

    /// <summary>
    /// Increage or decrease yHoverQuantify to hover more or less
    /// </summary>
    float yHoverQuantity = 5.0f;
	Text damageText;
    /// <summary>
    /// It is the object that the indicator is attached to
    /// </summary>
    [HideInInspector]
    public GameObject damagedEntity;
    [HideInInspector]
    /// <summary>
    /// Quantity Indicator MUST BE FLY after instanciated, so, tween will occure, when it stops, it is destroyed
    /// </summary>
    public Tweener floatingMove;
    /// <summary>
    /// The damage text goes upward in the tween
    /// </summary>
    float tweenTime = 0.35f;
    /// <summary>
    /// The floating damage indicator will be instanciated at an offset to the attacker healh bar
    /// </summary>
    float initialOffset = 10.0f;
    /// <summary>
    /// the floating damage indicator will be destroyed in this time, after it stops moving
    /// </summary>
    float destroyTimeAfterTweenStops = 0.8f;
    float fadeOutTime = 0.2f;

    // Use this for initialization
    void Start () {
		damageText = this.gameObject.GetComponent<Text>();	
	}

    /// <summary>
    /// The indicator jumps up by initialOffset, then rises 5 units with an overshooting ease that
    /// ignores time scale. The fade starts at 0.8 - 0.2 = 0.6 seconds. Destruction follows 0.8
    /// seconds after that, so the indicator lives about 1.4 seconds.
    /// </summary>
    public void StartTween()
    {
        Vector3 initialPos = this.gameObject.transform.position;
        initialPos.y = initialPos.y + initialOffset;
        gameObject.transform.position = initialPos;
        floatingMove = transform.DOMoveY(yHoverQuantity, tweenTime).SetRelative().SetUpdate(true);
        floatingMove.SetEase(Ease.OutBack, 3.0f);
        DOVirtual.DelayedCall(destroyTimeAfterTweenStops - fadeOutTime, StartTextCrossFade);

    }
    public void BounceTween()
    {
        // Punches 2 units upward and back, replacing floatingMove with this tween.
        floatingMove = transform.DOPunchPosition(Vector3.up * 2.0f, tweenTime, vibrato: 3, elasticity: 1).SetRelative().SetUpdate(true);
    }

    /// <summary>
    /// Text is looked up here as well, since these setters are called right after Instantiate,
    /// before Start has run.
    /// </summary>
    public void SetText(string damage)
    {
        if (damageText == null)
        {
            damageText = this.gameObject.GetComponent<Text>();
        }
        damageText.text = damage;
    }
    public void SetTextSize(int size)
    {
        if (damageText == null)
        {
            damageText = this.gameObject.GetComponent<Text>();
        }
        damageText.fontSize = size;
    }

    public int GetTextSize()
    {
        if (damageText == null)
        {
            damageText = this.gameObject.GetComponent<Text>();
        }
        return damageText.fontSize;
    }

    public void SetTextColor(Color color)
    {
        if (damageText == null)
        {
            damageText = this.gameObject.GetComponent<Text>();
        }
        damageText.color = color;
    }

    /// <summary>
    /// With 100 total life: 25 or less shows red, below 50 shows orange, and 50 or more shows
    /// white.
    /// </summary>
    public void SetDamageColor(float totalLife, float remainingLife)
    {
        if (remainingLife <= totalLife / 4)
        {
            SetTextColor(Color.red);
        }
        else if (remainingLife < totalLife / 2)
        {
            SetTextColor(new Color(1.0f, 0.5f, 0.0f));
        }
        else if (remainingLife >= totalLife / 2)
        {
            SetTextColor(Color.white);
        }
    }

   private void StartTextCrossFade()
    {
        damageText.CrossFadeAlpha(0.0f, fadeOutTime, true);
        DestroyAfterTime(destroyTimeAfterTweenStops);
    }
    public void SetTextFont(Font newFont)
    {
        if (damageText == null)
        {
            damageText = this.gameObject.GetComponent<Text>();
        }
        damageText.font = newFont;
    }
    public Font GetTextFont()
    {
        if (damageText == null)
        {
            damageText = this.gameObject.GetComponent<Text>();
        }
        return damageText.font;
    }

    public void DestroyAfterTime(float time = 0)
    {
        Destroy(this.gameObject, time);
    }

    public void DestroyNow()
    {
        Destroy(this.gameObject);
    }
}
