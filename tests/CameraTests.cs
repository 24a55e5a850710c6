// Camera, input and interaction: orbit, free, first-person and fly-around cameras, hovering and selecting planets and tiles, the first-person controller.
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using ZenleVia.PlanetFactory;
using ZenleVia.UnityUtils.Input;

namespace PlanetFactory.Tests
{
    /// <summary>
    /// Each test drives the game through TestGame and simulated Input System devices, then checks
    /// the camera rig (CameraManager's transform) against the host planet; positions are compared
    /// as offsets from the planet centre, so the checks hold wherever the planet sits.
    /// </summary>
    public class CameraTests
    {
        /// <summary>
        /// Shorthand for the CameraManager singleton; every test reads its current state, target
        /// and transform through it.
        /// </summary>
        static CameraManager Cam => CameraManager.Instance;
        /// <summary>
        /// Offset from the host planet centre to the camera rig; its magnitude is the orbit
        /// distance, such as 10 once a planet is selected, and its direction shows how far the view
        /// has turned.
        /// </summary>
        static Vector3 FromPlanet => Cam.transform.position - TestGame.HostPlanet.transform.position;

        // The host started, orbit pushed as on enable, the camera rig 20 units in front of the planet, the mouse on the screen centre.
        static NetworkPlanet AimAtPlanet()
        {
            TestGame.StartHost();
            Cam.PushState<OrbitCameraState>();
            var planet = TestGame.HostPlanet;
            Cam.transform.SetPositionAndRotation(planet.transform.position + Vector3.back * 20f, Quaternion.identity);
            Mouse.current.position.Set(new Vector2(Screen.width / 2, Screen.height / 2));
            return planet;
        }

        /// <summary>
        /// Builds on AimAtPlanet: with the mouse on the screen centre over the planet, a left press
        /// and 120 runs leave the planet selected and the orbit settled at its distance before a
        /// test starts.
        /// </summary>
        static NetworkPlanet SelectPlanet()
        {
            var planet = AimAtPlanet();
            Mouse.current.leftButton.Press();
            TestGame.Run(120);
            return planet;
        }

        [Fact]
        public void MouseOverPlanetHoversAndClickSelectsItAndTheCameraFollows()
        {
            var planet = AimAtPlanet();
            int hovered = 0;
            // Each hover of the aimed planet adds 1 and any other planet adds 100, so a total of
            // exactly 1 proves there was one hover event, for this planet only.
            InteractionManager.Instance.OnPlanetHovered += p => hovered += p == planet ? 1 : 100;
            TestGame.Run(3);
            Assert.Equal(1, hovered);
            // Hovering alone does not select.
            Assert.Null(InteractionManager.Instance.SelectedPlanet);

            Mouse.current.leftButton.Press();
            TestGame.Run(120);
            Assert.Same(planet, InteractionManager.Instance.SelectedPlanet);
            Assert.IsType<OrbitCameraState>(Cam.CurrentAction);
            // The camera closes from the 20 units set in AimAtPlanet to an orbit distance of 10
            // within the 120 runs.
            Assert.Equal(10f, FromPlanet.magnitude, 1);

            // Moving the planet 30 units up after selection checks that the orbit follows the
            // target rather than a fixed point: the distance is 10 again after another 120 runs.
            planet.transform.position += Vector3.up * 30f;
            TestGame.Run(120);
            Assert.Equal(10f, FromPlanet.magnitude, 1);
        }

        [Fact]
        public void CameraTargetIsSelectedByMessage()
        {
            AimAtPlanet();
            var planet = TestGame.HostPlanet;
            // The message carries the planet's first child, not the planet itself, so the check
            // shows that the handler resolves a child to the planet that owns it, both for
            // selection and for the camera target.
            Cam.gameObject.SendMessage("OnSelectCameraTarget", planet.transform.GetChild(0));
            Assert.Same(planet, InteractionManager.Instance.SelectedPlanet);
            Assert.Same(planet.transform, Cam.TargetTransform);
        }

        [Fact]
        public void DraggingTurnsTheOrbitViewAndItCoastsToAStop()
        {
            SelectPlanet();
            Vector3 before = FromPlanet;
            // A horizontal drag on the Move action, held for 10 runs, turns the orbit.
            InputManager.Instance["Move"].Move(new Vector2(1f, 0f));
            TestGame.Run(10);
            InputManager.Instance["Move"].Release();
            TestGame.Run(1);
            // Taken one run after release so that the next check measures only motion after the
            // drag: over 10 more runs the view must still turn by more than 1 degree.
            Vector3 released = FromPlanet;
            TestGame.Run(10);
            Assert.True(Vector3.Angle(released, FromPlanet) > 1f, "coasts after release");
            // 600 runs let the coasting die out; the view must then have turned more than 10
            // degrees in all, move by no more than 1e-3 over 30 further runs, and keep the orbit
            // distance of 10.
            TestGame.Run(600);
            Vector3 stopped = FromPlanet;
            TestGame.Run(30);
            Assert.True(Vector3.Angle(before, stopped) > 10f);
            Assert.True(Vector3.Distance(stopped, FromPlanet) < 1e-3f, "stopped");
            Assert.Equal(10f, stopped.magnitude, 1);
        }

        [Fact]
        public void ZoomStaysWithinMinAndMaxDistance()
        {
            SelectPlanet();
            // A huge negative Zoom value pushes the camera out to MaxDistance and a huge positive
            // one pulls it in to MinDistance; neither overshoots its limit.
            InputManager.Instance["Zoom"].Move(-1e5f);
            TestGame.Run(120);
            Assert.Equal(Cam.MaxDistance, FromPlanet.magnitude, 1);
            InputManager.Instance["Zoom"].Move(1e5f);
            TestGame.Run(120);
            Assert.Equal(Cam.MinDistance, FromPlanet.magnitude, 1);
        }

        [Fact]
        public void ToggleModeSwitchesToFreeCameraAndBackWithTheOrbitViewRestored()
        {
            SelectPlanet();
            // A short vertical drag first moves the orbit off its starting view, so the restore
            // check below compares against a view the toggle could not reach by chance.
            InputManager.Instance["Move"].Move(new Vector2(0f, 1f));
            TestGame.Run(5);
            InputManager.Instance["Move"].Release();
            TestGame.Run(600);
            // The settled orbit position, recorded to compare against after returning from the
            // free camera.
            Vector3 orbit = Cam.transform.position;

            Cam.ToggleMode();
            Assert.IsType<FreeCamState>(Cam.CurrentAction);
            // The forward direction at the moment of switching; movement is measured along it, so
            // any sideways drift does not count.
            Vector3 forward = Cam.TargetCamera.transform.forward;
            InputManager.Instance["Move"].Move(new Vector2(0f, 1f));
            InputManager.Instance["CameraBoost"].Press();
            TestGame.Run(30);
            InputManager.Instance["Move"].Release();
            // Moving forward with CameraBoost held for 30 runs carries the rig 10 units along that
            // forward direction.
            Assert.Equal(10f, Vector3.Dot(Cam.transform.position - orbit, forward), 1);

            Cam.ToggleMode();
            Assert.IsType<OrbitCameraState>(Cam.CurrentAction);
            // After toggling back, 120 runs bring the rig to within 0.01 of the recorded orbit
            // position, even though the free camera moved it 10 units away.
            TestGame.Run(120);
            Assert.True(Vector3.Distance(orbit, Cam.transform.position) < 0.01f);
        }

        [Fact]
        public void FlyAroundStatePopsItselfAfterItsDurationOnlyWhileItHasATarget()
        {
            TestGame.StartHost();
            // A fly-around state with a duration of 0.5, pushed directly onto the camera without a
            // target.
            var fly = new FlyAroundLikeCrazyState(Cam, 0.5f);
            Cam.PushAction(fly, false);
            TestGame.Run(60);
            // Without a target the state is still current after 60 runs, so its duration does not
            // run out while it has nothing to circle.
            Assert.Same(fly, Cam.CurrentAction);

            Cam.SetTarget(TestGame.HostPlanet.transform, false);
            TestGame.Run(20);
            Assert.Same(fly, Cam.CurrentAction);
            // While it flies around the target, the rig stays within the orbit limits.
            Assert.InRange(FromPlanet.magnitude, Cam.MinDistance, Cam.MaxDistance);
            TestGame.Run(20);
            // Another 20 runs end the duration and the state pops itself, which leaves the
            // first-person state beneath it current and the cursor locked.
            Assert.IsType<FPSCameraState>(Cam.CurrentAction);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void FpsStatePutsTheRigOnTheCameraHolder()
        {
            TestGame.StartHost();
            // Starting a host leaves the first-person camera state current with no further input.
            Assert.IsType<FPSCameraState>(Cam.CurrentAction);
            Transform holder = TestGame.HostPlayer.GetComponent<FPSPlayerControllerTest>().CameraHolder;
            Quaternion look = holder.rotation;
            // A mouse delta of (20, 10) for one run turns the player's camera holder by more than
            // 10 degrees, and the rig then sits exactly on the holder's position and rotation.
            Mouse.current.delta.Set(new Vector2(20f, 10f));
            TestGame.Run(1);
            Assert.True(Quaternion.Angle(look, holder.rotation) > 10f);
            Assert.Equal(holder.position, Cam.transform.position);
            Assert.True(Quaternion.Angle(holder.rotation, Cam.transform.rotation) < 0.01f);

            // Another player joining does not take the host's camera.
            var state = Cam.CurrentAction;
            // Connects a second client through the test payload; one run later the camera state
            // object and the rig position must be unchanged.
            Unity.Netcode.NetworkManager.Singleton.ConnectRemoteClient(TestGame.Payload(System.Guid.NewGuid(), "Alice"), out _);
            TestGame.Run(1);
            Assert.Same(state, Cam.CurrentAction);
            Assert.Equal(holder.position, Cam.transform.position);
        }

        [Fact]
        public void HoveredTileMarkerIsBuiltAroundTheTileAndHiddenOffThePlanet()
        {
            var planet = SelectPlanet();
            // Casts the same ray the mouse uses from the screen centre to find the hit point and
            // the tile beneath it.
            Assert.True(Physics.Raycast(Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue()), out RaycastHit hit));
            var tile = planet.HexSphere.GetClosestTile(hit.point);
            Transform marker = Object.FindFirstObjectByType<HoveredTileVisualController>().transform.GetChild(0);
            Assert.True(marker.gameObject.activeSelf);
            Vector3[] vertices = marker.GetComponent<MeshFilter>().mesh.vertices;
            // The marker mesh has 12 vertices per tile corner, so a hexagonal tile gives 72 and a
            // pentagonal one 60.
            Assert.Equal(tile.Data.CornerVertices.Count * 12, vertices.Length);
            Vector3 sum = Vector3.zero;
            // Summing the vertex directions gives a vector pointing at the middle of the marker;
            // it must lie within 1 degree of the tile centre, which shows the marker is built
            // around the tile.
            foreach (Vector3 v in vertices) sum += v.normalized;
            Assert.True(Vector3.Angle(sum, tile.Data.CenterPosition) < 1f);
            Assert.True(Vector3.Angle(hit.point - planet.transform.position, tile.Data.CenterPosition) < 10f);

            int unhovered = 0;
            InteractionManager.Instance.OnPlanetUnhovered += p => unhovered++;
            // Moving the mouse to the screen corner takes it off the planet: the marker hides and
            // exactly one unhover event is raised.
            Mouse.current.position.Set(Vector2.zero);
            TestGame.Run(1);
            Assert.False(marker.gameObject.activeSelf);
            Assert.Equal(1, unhovered);
        }

        [Fact]
        public void WAndSpaceGiveThePlayerVelocityAlongTheSurfaceAndAwayFromTheCentre()
        {
            TestGame.StartHost();
            var player = TestGame.HostPlayer;
            Vector3 centre = TestGame.HostPlanet.transform.position;
            // Finds the surface straight above the planet centre by casting down from 20 units up,
            // then puts the player 0.5 above it with no velocity and no rotation, so its forward
            // is level.
            Assert.True(Physics.Raycast(centre + Vector3.up * 20f, Vector3.down, out RaycastHit ground));
            player.transform.SetPositionAndRotation(ground.point + Vector3.up * 0.5f, Quaternion.identity);
            var body = player.GetComponent<Rigidbody>();
            body.linearVelocity = Vector3.zero;

            Keyboard.current.wKey.Press();
            TestGame.Run(2);
            Vector3 along = Vector3.ProjectOnPlane(body.linearVelocity, Vector3.up);
            // Two runs with W held give a speed of 6 along the ground, pointing within 5 degrees
            // of the player's forward.
            Assert.Equal(6f, along.magnitude, 2);
            Assert.True(Vector3.Angle(along, player.transform.forward) < 5f);

            Keyboard.current.wKey.Release();
            Keyboard.current.spaceKey.Press();
            TestGame.Run(2);
            // Space gives more than 3 units per second away from the planet centre, which is the
            // player's local up.
            Assert.True(Vector3.Dot(body.linearVelocity, (player.transform.position - centre).normalized) > 3f);
        }
    }
}
