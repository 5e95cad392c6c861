/*
 * Opens the linked shop door when a collider tagged "ShopVisitor" enters this trigger.
 */
using UnityEngine;

public class ShopEntranceDoorVisistorChecker : MonoBehaviour
{


	public ShopEntranceDoor shopEntranceDoor;

	void OnTriggerEnter2D(Collider2D other)
	{
		if (other.CompareTag("ShopVisitor"))
		{
			shopEntranceDoor.VisitiorOpenShop();
		}
	}
}
