using DG.Tweening;
using UnityEngine;

public class Slime3DRandomRotation : MonoBehaviour
{
    [SerializeField]
    private Transform followTarget;

    // Start is called before the first frame update
    void Start()
    {
        // Any target set in the inspector is replaced by the hero.
        followTarget = HeroMerchant.Instance.transform;
    }
    // Update is called once per frame
    void Update()
    {
        // Starts new tweens every frame, each easing toward the hero's current height over half a
        // second.
        transform.DOMoveY(followTarget.position.y, 0.5f);
        transform.DORotate(Vector3.right * (Mathf.Abs(followTarget.position.y) / 4 % 360), 0.5f).SetEase(Ease.InCirc);
   
    }
}
