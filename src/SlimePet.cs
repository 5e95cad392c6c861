using UnityEngine;

/// <summary>
/// The hero's pet slime in the town: it follows him, keeping followDistance away. The shop turns it off while the
/// hero is inside.
/// </summary>
public class SlimePet : MonoBehaviour
{
    public float followDistance = 40f;
    public float speed = 80f;

    void Update()
    {
        if (!HeroMerchant.Instance)
        {
            return;
        }

        Vector3 toHero = HeroMerchant.Instance.transform.position - transform.position;
        toHero.z = 0f;
        float gap = toHero.magnitude - followDistance;
        if (gap > 0f)
        {
            transform.position += toHero.normalized * Mathf.Min(gap, speed * Time.deltaTime);
        }
    }
}
