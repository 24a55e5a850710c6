// Free-flying camera state: Move flies the rig along the camera's view, CameraBoost doubles the speed.
using ZenleVia.UnityUtils.Input;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
    public class FreeCamState : CameraManager.CameraState
    {
        /// <summary>Units per second, doubled while CameraBoost is held.</summary>
        public float Speed { get; set; } = 10f;

        InputAction moveAction, cameraBoostAction;

        public FreeCamState(CameraManager manager) : base(manager) { }

        public override void OnBegin()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            moveAction = InputManager.Instance["Move"];
            cameraBoostAction = InputManager.Instance["CameraBoost"];
        }

        public override void OnUpdate()
        {
            Vector2 move = moveAction.ReadValue<Vector2>();
            float speed = Speed * (cameraBoostAction.IsPressed() ? 2f : 1f);
            Transform cam = mgr.TargetCamera.transform;
            mgr.transform.position += (cam.forward * move.y + cam.right * move.x) * speed * Time.deltaTime;
        }

        // Only actions were read (no callbacks registered), so leaving just drops them.
        public override void OnInterrupt()
        {
            moveAction = cameraBoostAction = null;
        }

        public override void OnFinish()
        {
            moveAction = cameraBoostAction = null;
        }
    }
}
