/*
 * Unlocks a platform achievement whenever a collider tagged Player enters this object's 2D
 * trigger.
 */
using UnityEngine;
using EvsaLin.Platforms;

public class CrazyPeteShitPlace : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if(collision.tag == "Player")
        {
            Platform.Achievements.UnlockAchievement("CRAZY_PETE_SPECIAL_PLACE");
        }
    }
}
