/*
 * Spawns floating damage and gold labels from prefabs, parented to this object or to a damaged
 * entity, and keeps them in quantityIndicators. The instance is found lazily in the scene and also
 * assigned in Start. Each label's move tween gets a completion callback that prunes destroyed
 * entries from the list.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class QuantitytIndicatorManager : MonoBehaviour {

    static QuantitytIndicatorManager _instance;
    public static QuantitytIndicatorManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<QuantitytIndicatorManager>();
            }
            return _instance;
        }
    }
    [HideInInspector]
    public List<GameObject> quantityIndicators;
    public GameObject floatingDamageIndicatorPrefab;
    public GameObject moneyIndicatorPrefab;
    [Header("Font")]
    public Font fontBig;
    public Font fontSmall;

    // Use this for initialization
    void Start () {
        _instance = this;
	}



    public void InstantiateFloatingDamageIndicator(float damage, Vector3 position, float totalTargetHealth, float remainingHealth, GameObject damagedEntity, bool isInvencible = false, int size = 1, bool parentEntity = false)
    {
        GameObject go = Instantiate(floatingDamageIndicatorPrefab, position, Quaternion.identity);
        // Parenting to the entity makes the label follow it; position and scale are set again
        // after parenting so the label sits at z 2 with unit local scale.
        if(parentEntity)
            go.transform.parent = damagedEntity.transform;
        else
            go.transform.SetParent(this.gameObject.transform);
        position.z = 2;
        go.transform.position = position;
		go.GetComponent<RectTransform> ().localScale = Vector3.one;
        FloatingDamageIndicator damageComponent = go.GetComponent<FloatingDamageIndicator>();
        // A size above 1 uses the big font and multiplies the prefab font size, so 20 with size 2
        // gives 40.
        if (size > 1)
        {
            damageComponent.SetTextFont(fontBig);
            damageComponent.SetTextSize( damageComponent.GetTextSize() * size);
        }
        else
        {
            damageComponent.SetTextFont(fontSmall);
        }
        int damageInt = 0;
        // Damage of 1 or more is rounded, with halves going to the even number so 2.5 shows 2;
        // anything above 0.0001 shows 1 so tiny hits stay visible, and the rest shows 0.
        if (damage >= 1)
            damageInt = Mathf.RoundToInt(damage);
        else if (damage > 0.0001f)
            damageInt = 1;

        if (isInvencible)
            damageComponent.SetText("✖");
        else
            damageComponent.SetText(damageInt.ToString());
        damageComponent.SetDamageColor(totalTargetHealth, remainingHealth);
        damageComponent.damagedEntity = damagedEntity;
        damageComponent.StartTween();
        quantityIndicators.Add(go);
        // RemoveAll only drops indicators already destroyed, and a damage label is destroyed well
        // after its 0.35 s move ends, so it leaves the list on a later call.
        damageComponent.floatingMove.OnComplete(RemoveDestroyedDamageIndicatorFromList);
    }


    /// <summary>
    /// Returns the label's move tween so the caller can wait on it or chain onto it.
    /// </summary>
    public Tweener InstantiateMoneyIndicator(float gold, Vector3 position, Vector3 destinyPosition)
    {
        GameObject go = Instantiate(moneyIndicatorPrefab, position, Quaternion.identity);
        go.transform.SetParent(this.gameObject.transform);
        go.transform.position = position;

        go.GetComponent<RectTransform>().localScale = Vector3.one;
        go.GetComponent<FloatingGoldIndicator>().SetText(gold.ToString());
        go.GetComponent<FloatingGoldIndicator>().SetTextColor(Color.yellow);
        go.GetComponent<FloatingGoldIndicator>().SetDestinyPosition(destinyPosition);
        Tweener floatingMove = go.GetComponent<FloatingGoldIndicator>().StartTween();
        quantityIndicators.Add(go);
        go.GetComponent<FloatingGoldIndicator>().floatingMove.OnComplete(RemoveDestroyedDamageIndicatorFromList);
        return floatingMove;
    }

    public void RemoveDestroyedDamageIndicatorFromList()
    {
        // Destroyed Unity objects compare equal to null, so this removes every entry whose
        // GameObject has been destroyed.
        quantityIndicators.RemoveAll(item => item == null);
    }



}
