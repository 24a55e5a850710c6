/*
 * Camera state that randomly drifts yaw, pitch, roll and orbit distance around the manager's
 * target, and reports done once duration seconds have passed.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	public class FlyAroundLikeCrazyState : CameraManager.CameraState
	{
		private float yaw;
		private float pitch;
		private float roll;

		private float distance;
		private float targetDistance;
		private float zoomVelocity;

		private readonly float duration;
		private float elapsedTime;

		public FlyAroundLikeCrazyState(CameraManager manager, float duration) : base(manager)
		{
			this.duration = duration;
		}

		public override void OnBegin()
		{
			Vector3 euler = mgr.TargetCamera.transform.rotation.eulerAngles;
			yaw = euler.y;
			pitch = euler.x;
			roll = euler.z;

			// Always starts 10 units out, ignoring the previous distance.
			distance = targetDistance = 10f;
		}

		public override void OnUpdate()
		{
			// Without a target, elapsed time does not advance, so the state never finishes.
			if (!mgr.TargetTransform) return;

			// The random rate is scaled by frame time, so yaw moves up to 180 degrees per second
			// in either direction.
			yaw += Random.Range(-180f, 180f) * Time.deltaTime;
			pitch += Random.Range(-90f, 90f) * Time.deltaTime;
			roll += Random.Range(-360f, 360f) * Time.deltaTime;

			targetDistance += Random.Range(-5f, 5f) * Time.deltaTime;
			distance = Mathf.SmoothDamp(distance, targetDistance, ref zoomVelocity, 0.1f);
			// Only distance is clamped; targetDistance can drift past the limits while distance
			// stays pinned.
			distance = Mathf.Clamp(distance, mgr.MinDistance, mgr.MaxDistance);

			Quaternion rotation = Quaternion.Euler(pitch, yaw, roll);
			mgr.TargetCamera.transform.rotation = rotation; // Apply insane roll to camera

			Vector3 offset = rotation * Vector3.back * distance;
			mgr.transform.position = mgr.TargetTransform.position + offset;

			elapsedTime += Time.deltaTime;
		}

		public override bool IsDone => elapsedTime >= duration;
	}
}
