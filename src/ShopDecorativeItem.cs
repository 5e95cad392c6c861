/*
 * Unity component whose Init takes a prefab name and does nothing.
 */
using UnityEngine;

public class ShopDecorativeItem : MonoBehaviour
{
   public void Init(string decorativePrefabName)
   {
       
   }
}
