/*
 * When a weapon-tagged collider enters this trigger, pushes the body straight away from the hero
 * with pushForce, applying it at a random point up to 30 units from the centre so the hit also
 * adds spin.
 */
using UnityEngine;

public class GolemKingBossEye : MonoBehaviour
{

    private Rigidbody2D body;
    public float pushForce;
    void Awake()
    {
        body = GetComponent<Rigidbody2D>();
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Shield" || collision.tag == "ShortSword" || collision.tag == "BigSword" ||
            collision.tag == "Spear" || collision.tag == "Gloves" || collision.tag == "Bow")
        {
            body.AddForceAtPosition((transform.position - HeroMerchant.Instance.transform.position).normalized * pushForce,
                                    transform.position + (Vector3)Random.insideUnitCircle * 30f);
        }
    }
}
