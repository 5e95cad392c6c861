/*
 * Holds UI references and state for one required-ingredient row; it has no logic.
 */
using UnityEngine;
using UnityEngine.UI;

public class RequiredIngredientSlotGUI : MonoBehaviour
{
    public Image RequiredItemImage;
    public Text RequiredQuantity;
    public Text OwnQuantity;
    public Image CheckRequired;
    public RecipeIngredient ingredient;

    public bool discovered = false;


}
