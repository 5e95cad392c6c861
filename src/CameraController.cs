/*
 * Runs a free camera mode toggled by pressing the left stick. While it is on, the hero controller
 * and CameraManager are disabled. Stick or D-pad input pans the camera, the bumpers change the
 * zoom step, the triggers change the pan speed, two face buttons zoom both cameras together, and a
 * third toggles the HUD. Leaving the mode enables both components again.
 */
using DG.Tweening;
using UnityEngine;
using InControl;

public class CameraController : MonoBehaviour
{
	public HeroMerchantActions inputDevice;

	public bool isCameraMode = false;
	public bool HudEnable = false;
	public float speed = 10;
	public float zoomSpeed = 1;
	public float lerpValue = 0.5f;

	private CameraManager cameraManager;
	private HeroMerchantController controller;

	void Start()
	{
		inputDevice = InputActionsManager.Instance.actions;
		cameraManager = CameraManager.Instance;
	}

	void LateUpdate()
	{
		if (inputDevice.ButtonLeftStick.WasPressed)
		{
			isCameraMode = !isCameraMode;
			if (isCameraMode)
			{
				ChangeModeToCamera();
			}
			else
			{
				ChangeModeToGame();
			}
		}

		if (isCameraMode)
		{
			var move = inputDevice.LeftStick.LastValue;
			// The left stick takes priority, and the D-pad is read only while the stick is at
			// rest.
			if(move.magnitude <= 0)
			{
				move = inputDevice.DPad.LastValue;
			}
			
			if (move.magnitude > 0)
			{
				// The target lies lerpValue of the way toward a point speed units along the input
				// direction; with speed 10 and lerpValue 0.5, the camera tweens 5 units over one
				// second.
				var pos1 = Vector2.Lerp(cameraManager.transform.position, cameraManager.transform.position + (Vector3)move.normalized * speed, lerpValue);
				cameraManager.transform.DOMove(pos1, 1f);
			}

			if (inputDevice.RightBumper.WasPressed)
			{
				zoomSpeed += 0.1f;
			}

			if (inputDevice.LeftBumper.WasPressed)
			{
				zoomSpeed -= 0.1f;
				if (zoomSpeed < 0)
				{
					zoomSpeed = 0;
				}
			}

			if (inputDevice.LeftTrigger)
			{
				speed -= 0.2f;
				if (speed < 0)
				{
					speed = 0;
				}
			}

			if (inputDevice.RightTrigger)
			{
				speed += 0.2f;
			}

			if (inputDevice.Action4.IsPressed)
			{
				// The main and anti-night cameras change by the same amount, so their sizes stay
				// matched.
				cameraManager._camera.orthographicSize -= zoomSpeed;
				cameraManager._AntiNightCamera.orthographicSize -= zoomSpeed;
			}

			if (inputDevice.Action2.IsPressed)
			{
				cameraManager._AntiNightCamera.orthographicSize += zoomSpeed;
				cameraManager._camera.orthographicSize += zoomSpeed;
			}

			if(inputDevice.Action1.WasPressed)
			{
				HudEnable = !HudEnable;
				HUDManager.Instance.gameObject.SetActive(HudEnable);
				cameraManager._GUICamera.enabled = HudEnable;
			}
		}
	}

	void ChangeModeToCamera()
	{
		var cameraManagerTransform = cameraManager.transform;
		// Pending pan tweens are killed before CameraManager is disabled, so the camera stops
		// where it is.
		cameraManagerTransform.DOKill();
		cameraManager = CameraManager.Instance;
		controller = HeroMerchant.Instance.heroMerchantController;
		controller.enabled = false;
		cameraManager.enabled = false;
	}
    
	void ChangeModeToGame()
	{
		cameraManager = CameraManager.Instance;
		controller = HeroMerchant.Instance.heroMerchantController;
		controller.enabled = true;
		cameraManager.enabled = true;
	}
}
