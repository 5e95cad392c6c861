/*
 * Sets the Image fill to the Slider's position within its range each time OnValueChanged runs: a
 * value of 5 on a 0–10 slider fills 0.5.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class ImageFillAmountFromSlider : MonoBehaviour
{
    public Image fillImage;

    private Slider slider;

    void Start()
    {
        slider = GetComponent<Slider>();
    }

    public void OnValueChanged()
    {
        fillImage.fillAmount = (slider.value - slider.minValue) / (slider.maxValue - slider.minValue);
    }
}
