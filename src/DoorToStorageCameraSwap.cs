/*
 * Moves the shop camera between the shop view and the storage view depending on which side of this
 * object the player stands. Start caches the player transform and begins a repeating position
 * check, and the public methods can also move the camera directly.
 */
using UnityEngine;

public class DoorToStorageCameraSwap : MonoBehaviour
{
    private Transform transformPlayer;

    // Start is called before the first frame update
    void Start()
    {
        transformPlayer = HeroMerchant.Instance.transform;
        // Checks the player position ten times a second from the first frame for as long as this
        // object runs.
        InvokeRepeating("CheckPlayerPos",0, 0.1f);
    }

    private void CheckPlayerPos()
    {
        // Beyond 50 units the camera is left alone, so other areas keep their own camera moves.
        if (Vector3.Distance(transformPlayer.position, transform.position) < 50)
        {
            Vector3 playerPosition = transformPlayer.position;
            // Being above this object counts as the storage side; at equal or lower height the
            // shop view is used.
            if (playerPosition.y > transform.position.y)
            {
                MoveCameraToStorage();
            }
            else
            {
                MoveCameraToShop();
            }
        }
    }

    public void SwapCameraPosition()
    {
        // Toggles by comparing the camera's follow target with the shop point; any other target
        // sends the camera to the shop view.
        if (CameraManager.Instance.followTarget == ShopManager.Instance.references.shopCameraPoint)
        {
            CameraManager.Instance.MoveTo(ShopManager.Instance.references.storageCameraPoint.position, 2f, true, false, false);
        }
        else
        {
            CameraManager.Instance.MoveTo(ShopManager.Instance.references.shopCameraPoint.position, 2f, true, false, false);
        }
    }

    public void MoveCameraToStorage()
    {
        CameraManager.Instance.MoveTo(ShopManager.Instance.references.storageCameraPoint.position, 2f, true, false, false);
    }

    public void MoveCameraToShop()
    {
        CameraManager.Instance.MoveTo(ShopManager.Instance.references.shopCameraPoint.position, 2f, true, false, false);
    }
}
