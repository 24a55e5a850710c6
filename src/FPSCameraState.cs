using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	public class FPSCameraState : CameraManager.CameraState
	{
		private Transform cameraHolder;
		private readonly FPSPlayerControllerTest playerController; // Keeping reference for safe initialization

		/// <summary>
		/// This constructor leaves no holder or controller, so OnLateUpdate does nothing.
		/// </summary>
		public FPSCameraState(CameraManager manager) : base(manager)
		{
		}

		public FPSCameraState(FPSPlayerControllerTest controller, CameraManager manager) : base(manager)
		{
			playerController = controller;
			cameraHolder = controller.CameraHolder;
		}

		public override void OnBegin()
		{
			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;

			// Fail-safe: If cameraHolder wasn't assigned but we have a target transform, try to find it
			if (cameraHolder == null && mgr.TargetTransform != null && playerController != null)
			{
				cameraHolder = playerController.CameraHolder;
			}
		}

		public override void OnLateUpdate()
		{
			// Without a holder the camera stays where it was, but the cursor stays locked.
			if (cameraHolder == null) return;

			// Snap to first person holder
			mgr.transform.SetPositionAndRotation(cameraHolder.position, cameraHolder.rotation);
		}

		/// <summary>
		/// Both ways of leaving restore the cursor so other states get a visible, free pointer.
		/// </summary>
		public override void OnInterrupt()
		{
			ReleaseCursor();
		}

		public override void OnFinish()
		{
			ReleaseCursor();
		}

		private void ReleaseCursor()
		{
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
		}
	}
}
