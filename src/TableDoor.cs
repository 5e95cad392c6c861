/*
 * Opens an animated door while an object tagged Player is inside this trigger and closes it when
 * the object leaves. A matching open or close sound plays each time. The sound component is
 * fetched or added in Start.
 */
using UnityEngine;

public class TableDoor : MonoBehaviour
{
    public Animator door;

    SoundsTableDoor _soundsTableDoor;

    void Start()
    {
        _soundsTableDoor = gameObject.GetOrAddComponent<SoundsTableDoor>();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            door.SetBool("Open", true);
            _soundsTableDoor.PlayTableDoorOpen();
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            door.SetBool("Open", false);
            _soundsTableDoor.PlayTableDoorClose();
        }
    }
}
