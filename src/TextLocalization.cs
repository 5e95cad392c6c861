/*
 * Puts the localized string for Key into the GameObject's Text when it starts, in edit mode too.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode()]
[AddComponentMenu("Scripts/Localization/TextLocalization")]
public class TextLocalization : MonoBehaviour
{
	public string Key;
    private string _value;

    public string Value
    {
        get { return this._value; }
        set { this._value = value; }
    }

	void Start ()
	{
		var thisText = gameObject.GetComponent<Text>();
		
		if (!string.IsNullOrEmpty(this.Key))
		{
			this.Value = EvsaLin.Languages.I2.Localization.Get(this.Key);
		}
		
		// An empty Key leaves Value as set beforehand; nothing is written without a Text or a
		// value.
		if (thisText != null && this.Value != null)
		{
			thisText.text = this.Value;
		}
	}
	

	
}
