/*
 * When the player enters the box trigger, gives the camera manager a rectangle built from the
 * collider and stretched vertically by the two margins, and makes the camera follow the hero.
 */
using UnityEngine;

public class CameraArea : MonoBehaviour
{
    private Rect _area;

    public float YMargin = 500;
    public float YMarginUp = 500;

    void Start()
    {
        BoxCollider2D col = GetComponent<BoxCollider2D>();

        if (col)
        {
            // The height grows by YMargin + YMarginUp and the position shifts up by half their
            // difference; with 500 below and 700 above, the height grows by 1200 and the position
            // moves up 100.
            float offset = (YMarginUp - YMargin) * 0.5f;

            _area = new Rect(col.offset + (Vector2)transform.position + Vector2.up * offset, col.size + Vector2.up * (YMargin + YMarginUp));
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            CameraManager.Instance.SetArea(_area);
            CameraManager.Instance.SetFollowTarget(HeroMerchant.Instance.transform);
        }
    }
}
