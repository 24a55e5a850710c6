using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
	[RequireComponent(typeof(Rigidbody))]
	public class FPSPlayerControllerTest : NetworkBehaviour, INetworkPlayerComponent
	{
		#region Serialized Variables

		[Header("Movement")]
		[SerializeField] private float moveSpeed = 6f;
		[SerializeField] private float jumpForce = 5f;
		[SerializeField] private float gravity = 20f; // Helper gravity for spherical alignment

		[Header("Mouse Look")]
		[SerializeField] private float mouseSensitivity = 3f;
		[SerializeField] private float maxLookAngle = 80f;

		[Header("References")]
		[SerializeField] private Transform cameraHolder; // An empty Transform child used to anchor the FPSCameraState

		#endregion

		#region Cache

		private Rigidbody rb;
		private float verticalLookRotation;
		private bool isGrounded;
		private Transform planet;
		public Transform CameraHolder => cameraHolder;

		#endregion

		/// <summary>
		/// The camera state is built with this controller so it can follow its camera holder.
		/// </summary>
		public void Initialize(NetworkPlayer networkPlayer)
		{
			planet = networkPlayer.PlayerPlanet.transform;
			
			// Only the local player's own controller takes the camera.
			if (!IsOwner) return;
			CameraManager.Instance.PushAction(new FPSCameraState(this, CameraManager.Instance), true);
		}

		#region MonoBehaviour Methods

		private void Awake()
		{
			rb = GetComponent<Rigidbody>();
			// Built-in gravity would pull along world down, not toward the planet.
			rb.useGravity = false; // We will handle gravity manually towards the planet center
		}

		public override void OnNetworkSpawn()
		{
			base.OnNetworkSpawn();

			// Disable this component if it's not ours
			if (!IsOwner)
			{
				// Disabling stops Update and FixedUpdate, so only the owner drives this body.
				enabled = false;
			}
		}

		private void Update()
		{
			// Handle Look (Only needs to be in Update for responsiveness)
			HandleMouseLook();

			// Check ground state
			CheckGrounded();

			// Handle continuous jump input check (Polling is often better for jumping)
			if (Keyboard.current.spaceKey.wasPressedThisFrame && isGrounded)
			{
				Jump();
			}
		}

		private void FixedUpdate()
		{
			ApplyGravity();

			Move();

			// Snap player rotation to the local 'up' (away from planet center)
			AlignToPlanet();
		}

		#endregion

		#region Custom Methods

		// Helper gravity to pull player to the planet center
		private void ApplyGravity()
		{
			Vector3 gravityUp = (transform.position - planet.position).normalized;

			rb.AddForce(-gravityUp * gravity, ForceMode.Acceleration);
		}

		// Keeps the player standing upright, rotates towards surface
		private void AlignToPlanet()
		{
			// Calculate surface normal (direction from center to player)
			Vector3 gravityUp = (transform.position - planet.position).normalized;

			// Find rotation to align current up vector with surface up
			Quaternion targetRotation = Quaternion.FromToRotation(transform.up, gravityUp) * transform.rotation;

			// Each physics step covers 10 × deltaTime of the remaining turn, e.g. 0.2 at a 0.02 s
			// step.
			transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, 10f * Time.deltaTime);
		}

		private void Move()
		{
			// Get Input
			Vector2 input = Keyboard.current != null ? new Vector2((Keyboard.current.dKey.isPressed ? 1 : 0) - (Keyboard.current.aKey.isPressed ? 1 : 0),
																   (Keyboard.current.wKey.isPressed ? 1 : 0) - (Keyboard.current.sKey.isPressed ? 1 : 0)) : Vector2.zero;
			float horizontal = input.x;
			float vertical = input.y;

			// 1. Calculate Direction: We need to move relative to the LOCAL surface, not world space.
			// Project the player's facing direction onto the tangent plane of the planet.

			// Forward/Backward relative to surface
			Vector3 forwardDirection = Vector3.Cross(transform.right, GetGravityUp());
			// Right/Left relative to surface
			Vector3 rightDirection = Vector3.Cross(GetGravityUp(), forwardDirection);

			// Calculate target velocity
			Vector3 targetDirection = (forwardDirection * vertical + rightDirection * horizontal).normalized;
			Vector3 targetVelocity = targetDirection * moveSpeed;

			// Preserve vertical velocity (falling/jumping) while changing horizontal velocity
			Vector3 currentVelocity = Vector3.ProjectOnPlane(rb.linearVelocity, GetGravityUp());

			// Apply force difference to reach target velocity
			Vector3 velocityChange = targetVelocity - currentVelocity;

			// VelocityChange applies the difference in one step, so tangent speed snaps to the
			// target each step.
			rb.AddForce(velocityChange, ForceMode.VelocityChange);
		}

		private void Jump()
		{
			// Jump directly "away" from the planet center
			rb.AddForce(GetGravityUp() * jumpForce, ForceMode.Impulse);
		}

		private void HandleMouseLook()
		{
			Vector2 mouseDelta = Mouse.current.delta.ReadValue();
			float mouseX = mouseDelta.x * mouseSensitivity;
			float mouseY = mouseDelta.y * mouseSensitivity;

			// Rotate Player Body (Yaw)
			transform.Rotate(0f, mouseX, 0f, Space.Self);

			// Rotate CameraHolder/Head (Pitch)
			verticalLookRotation -= mouseY;
			verticalLookRotation = Mathf.Clamp(verticalLookRotation, -maxLookAngle, maxLookAngle);
			cameraHolder.localRotation = Quaternion.Euler(verticalLookRotation, 0f, 0f);
		}

		private void CheckGrounded()
		{
			// Simple raycast from center directed into the planet to check for ground
			// Used Ray for slightly better performance than SphereCast here if just needing a boolean in standard movement
			Ray ray = new Ray(transform.position, -GetGravityUp());

			// Grounded means a collider lies within 1.3 units toward the planet centre; any
			// collider counts.
			isGrounded = Physics.Raycast(ray, 1.3f);
		}

		// Helper to get the direction away from the planet center
		private Vector3 GetGravityUp()
		{
			return (transform.position - planet.position).normalized;
		}
		#endregion
	}
}
