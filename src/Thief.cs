/*
 * A thief agent tells its generator to remove it when killed. ThiefCatcher, sitting on a child
 * object, catches the parent thief when the player or action area touches it while either equipped
 * ability is in use.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(ThiefVisitorMind))]
[RequireComponent(typeof(PolyNav2DBody))]
public class Thief : Agent ,IVisitor
{
	private VisitorGenerator _visitorGenerator;
	
	/// <summary>
	/// OnKill calls RemoveVisitor on this generator, so it must be set before the thief is killed.
	/// </summary>
	public void SetVisitorGenerator(VisitorGenerator visitorGenerator)
	{
		_visitorGenerator = visitorGenerator;
	}
	
	protected override void OnKill()
	{
		_visitorGenerator.RemoveVisitor(this);
	}
	

}

public class ThiefCatcher : MonoBehaviour {

	public void CatchThief()
	{
		MasterAudio.PlaySound("shop_thief_caught");
		// The catcher reads the Thief component from its parent transform, not from its own
		// object.
		transform.parent.GetComponent<Thief>().SendAgentMessage<ThiefCaughtByWillMessage>();
	}
	void OnTriggerEnter2D(Collider2D collision)
	{
		if ( collision.CompareTag("Player") || collision.CompareTag("ActionArea") ) 
		{
			// Only contact while an ability in slot 1 or slot 2 is active counts as a catch.
			if (HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Ability1)
				.Ability.isInUse || HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Ability2)
				.Ability.isInUse)
			{
				CatchThief();
			}
		}
	}
}
