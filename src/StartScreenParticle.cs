/*
 * Gives each start-screen Image one of five shared materials, each looping its color through a
 * gradient, so many particles share a few animations.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class StartScreenParticle : MonoBehaviour
{
    const int num = 5;
    /// <summary>
    /// The first instance with an Image builds all five from its own material and starts their
    /// tweens, and later instances only pick one; a range of 1–2 gives legs of 5–10 seconds.
    /// </summary>
    static bool init;
    static Material[] material = new Material[num];
    static Tween[] tweens = new Tween[num];

    public Gradient gradient;
    public RangedFloat range;

    private Image _image;

    private void Start()
    {
        _image = GetComponent<Image>();
        if (!_image)
            return;

        if (!init)
        {
            init = true;
            for (int i = 0; i < num; i++)
            {
                material[i] = new Material(_image.material);
                tweens[i] = material[i].DOGradientColor(gradient, Random.Range(range.minValue, range.maxValue) * 5.0f)
                    .SetUpdate(false)
                    .SetLoops(-1, LoopType.Yoyo)
                    .SetEase(Ease.InFlash);
            }
        }
        _image.material = material[Random.Range(0, material.Length)];
    }
}
