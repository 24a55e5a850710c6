/*
 * Orbit camera mode that circles a followed point at a smoothed distance. OnBegin registers input
 * callbacks and either restores what the last OnInterrupt saved or starts at distance 10 with no
 * orbit or roll; OnInterrupt removes the same callbacks and saves. OnUpdate turns move input into
 * a decaying rotation velocity applied to currentOffset, wraps the roll and eases the distance
 * toward the zoom target. OnLateUpdate then eases the follow point toward the target, places the
 * camera behind it and aims it with the roll.
 */
using ZenleVia.UnityUtils.Input;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
	public class OrbitCameraState : CameraManager.CameraState
	{
		InputAction moveAction, rollAction, cameraBoostAction;

		/// <summary>
		/// initialOffset is the follow rotation relative to the target, taken when relative
		/// rotation is on; currentOffset builds up the user's orbit.
		/// </summary>
		Quaternion initialOffset = Quaternion.identity;
		Quaternion currentOffset = Quaternion.identity;

		float currentRoll;
		Vector2 rotationVelocity;
		float currentDistance;
		float targetDistance;
		float zoomVelocity;
		Vector3 followVelocity;
		Vector3 cameraVelocity;
		bool isRolling;
		bool keepRelativeRotation = false;

		/// <summary>
		/// The snapshot holds offsets, roll and distance only; velocities are not kept.
		/// </summary>
		Quaternion savedInitialOffset;
		Quaternion savedCurrentOffset;
		float savedRoll;
		float savedDistance;
		bool hasSavedState;

		public OrbitCameraState(CameraManager manager) : base(manager) { }

		public override void OnBegin()
		{
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;

			InputManager.Instance.RegisterActionCallback("HoldRoll", OnSetRoll, InputActionPhase.Started);
			InputManager.Instance.RegisterActionCallback("HoldRoll", OnSetRoll, InputActionPhase.Canceled);
			InputManager.Instance.RegisterActionCallback("MouseRoll", OnMouseRoll, InputActionPhase.Performed);
			InputManager.Instance.RegisterActionCallback("Zoom", OnZoom, InputActionPhase.Performed);

			moveAction = InputManager.Instance["Move"];
			rollAction = InputManager.Instance["Roll"];
			cameraBoostAction = InputManager.Instance["CameraBoost"];

			if (hasSavedState)
			{
				initialOffset = savedInitialOffset;
				currentOffset = savedCurrentOffset;
				currentRoll = savedRoll;
				currentDistance = targetDistance = savedDistance;
			}
			else
			{
				currentDistance = targetDistance = 10f;
				currentOffset = Quaternion.identity;
				currentRoll = 0f;

				// The relative offset is captured here only if relative rotation is already on;
				// otherwise initialOffset keeps its last value.
				if (mgr.TargetTransform && keepRelativeRotation)
					initialOffset = Quaternion.Inverse(mgr.TargetTransform.rotation) * mgr.FollowTransform.rotation;
			}
		}

		public override void OnInterrupt()
		{
			base.OnInterrupt();

			InputManager.Instance.UnregisterActionCallback("HoldRoll", OnSetRoll, InputActionPhase.Started);
			InputManager.Instance.UnregisterActionCallback("HoldRoll", OnSetRoll, InputActionPhase.Canceled);
			InputManager.Instance.UnregisterActionCallback("MouseRoll", OnMouseRoll, InputActionPhase.Performed);
			InputManager.Instance.UnregisterActionCallback("Zoom", OnZoom, InputActionPhase.Performed);

			savedInitialOffset = initialOffset;
			savedCurrentOffset = currentOffset;
			savedRoll = currentRoll;
			savedDistance = currentDistance;
			hasSavedState = true;
		}

		public override void OnUpdate()
		{
			HandleMomentumMovement();
			HandleRoll();
			HandleZoom();
		}

		public override void OnLateUpdate()
		{
			// Nothing moves while there is no target.
			if (!mgr.TargetTransform) return;

			mgr.FollowTransform.position = Vector3.SmoothDamp(
				mgr.FollowTransform.position,
				mgr.TargetTransform.position,
				ref followVelocity,
				mgr.FollowSmoothTime);

			if (keepRelativeRotation)
				mgr.FollowTransform.rotation = mgr.TargetTransform.rotation * initialOffset * currentOffset;

			// The camera sits currentDistance units along the rotated back axis: with all
			// rotations identity and distance 10, ten units along -Z from the follow point.
			Vector3 offsetVector = mgr.TargetTransform.rotation * initialOffset * currentOffset * Vector3.back * currentDistance;
			Vector3 desiredPosition = mgr.FollowTransform.position + offsetVector;

			mgr.transform.position = Vector3.SmoothDamp(
				mgr.transform.position,
				desiredPosition,
				ref cameraVelocity,
				mgr.FollowSmoothTime);

			Vector3 dirFromFollowToCam = (mgr.transform.position - mgr.FollowTransform.position).normalized;
			// Roll turns around the follow-to-camera axis after LookRotation, so it spins the view
			// about the line of sight.
			Quaternion roll = Quaternion.AngleAxis(currentRoll, dirFromFollowToCam);
			mgr.TargetCamera.transform.rotation = roll * Quaternion.LookRotation(mgr.FollowTransform.position - mgr.transform.position, mgr.FollowTransform.up);
		}

		void HandleMomentumMovement()
		{
			var inputVec = -moveAction.ReadValue<Vector2>();

			// Boost doubles acceleration, rotation speed and drag alike. Input under 0.1 in
			// magnitude is ignored, and the velocity snaps to zero once it falls below about
			// 0.032.
			float boost = cameraBoostAction.IsPressed() ? 2f : 1f;
			float adjustedAcceleration = mgr.Acceleration * boost;

			if (inputVec.sqrMagnitude > 0.01f)
				rotationVelocity += inputVec * adjustedAcceleration * Time.deltaTime;

			if (rotationVelocity.sqrMagnitude > 0.001f)
			{
				float speed = mgr.RotationSpeed * boost * Time.deltaTime;

				// The axes come from the orbit's own frame and are rolled, so yaw and pitch follow
				// the current roll; normalizing keeps repeated products from drifting.
				Vector3 worldUp = currentOffset * Vector3.up;
				Vector3 worldRight = currentOffset * Vector3.right;
				Vector3 dirFromTargetToCam = currentOffset * Vector3.back;

				Quaternion roll = Quaternion.AngleAxis(currentRoll, dirFromTargetToCam);
				Quaternion yawRot = Quaternion.AngleAxis(rotationVelocity.x * speed, roll * worldUp);
				Quaternion pitchRot = Quaternion.AngleAxis(-rotationVelocity.y * speed, roll * worldRight);

				currentOffset = yawRot * pitchRot * currentOffset;
				currentOffset = Quaternion.Normalize(currentOffset);

				rotationVelocity = Vector2.Lerp(rotationVelocity, Vector2.zero, Time.deltaTime * mgr.Drag * boost);
			}
			else
			{
				rotationVelocity = Vector2.zero;
			}
		}

		void HandleRoll()
		{
			var rollRead = rollAction.ReadValue<float>();
			if (Mathf.Approximately(rollRead, 0))
				return;

			// Repeat wraps into 0 to 360: 350 plus 20 gives 10. OnMouseRoll adds without wrapping.
			currentRoll = Mathf.Repeat(currentRoll + rollRead * mgr.RollSpeed * Time.deltaTime, 360f);
		}

		void HandleZoom()
		{
			currentDistance = Mathf.SmoothDamp(
				currentDistance,
				targetDistance,
				ref zoomVelocity,
				mgr.ZoomSmoothTime);
		}

		void OnZoom(InputAction.CallbackContext ctx)
		{
			// A positive reading lowers the target distance, clamped to the manager's limits;
			// HandleZoom then eases currentDistance toward it.
			float delta = -ctx.ReadValue<float>();
			targetDistance = Mathf.Clamp(
				value: targetDistance + delta * mgr.ZoomSpeed * Time.deltaTime,
				min: mgr.MinDistance,
				max: mgr.MaxDistance
				);
		}

		void OnMouseRoll(InputAction.CallbackContext ctx)
		{
			// Mouse roll counts only while HoldRoll is held, as OnSetRoll tracks, and the cursor
			// stays hidden during that time.
			if (!isRolling)
				return;

			Vector2 rollInput = ctx.ReadValue<Vector2>();
			currentRoll += rollInput.x * mgr.RollSpeed * Time.deltaTime;
		}

		void OnSetRoll(InputAction.CallbackContext ctx)
		{
			isRolling = ctx.started;
			Cursor.visible = !isRolling;
		}

		/// <summary>
		/// Turning this on captures the follow rotation relative to the target, so OnLateUpdate
		/// keeps that relation as the target turns; turning it off keeps the old initialOffset.
		/// </summary>
		public void SetRelativeRotation(bool value)
		{
			keepRelativeRotation = value;

			if (mgr.TargetTransform && keepRelativeRotation)
			{
				initialOffset = Quaternion.Inverse(mgr.TargetTransform.rotation) * mgr.FollowTransform.rotation;
			}
		}
	}
}
