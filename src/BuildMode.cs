/*
 * Runs the owner's build session while the component is enabled, and that happens only between
 * OnBegin and OnInterrupt or OnFinish. On enable, the owner creates a HexPlacementSystem and
 * routes primary, secondary and rotate input to it. Each update it sends the hovered tile and
 * selected structure id to the server for validation. The server writes netIsValidPlacement, and
 * the owner copies that value into the ghost material. Placement and removal go out as
 * PlaceServerRpc and RemoveServerRpc requests, and PlaceCurrent only sends one while the last
 * server verdict is valid.
 */
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Input;
using ZenleVia.UnityUtils.Runtime.ActionStacks;
using System;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
	public partial class BuildMode : NetActionBehaviour, INetworkPlayerComponent
	{
		#region Logging

		internal readonly static DLogCategory LogCategory = new("BuildController", Color.green);

		#endregion

		#region Serialized Variables

		[field: Header("GUI Icons")]
		[field: SerializeField] internal Sprite BuildIcon { get; private set; }
		[field: SerializeField] internal Sprite RemoveIcon { get; private set; }

		#endregion

		#region Settings

		/// <summary>
		/// Set only in SelectStructure, together with currentStructurePrefab and
		/// CurrentStructureData, so the three always describe the same entry.
		/// </summary>
		private TileContentID currentStructureId;
		private NetworkTileContentBase currentStructurePrefab;

		[SerializeField] private Material ghostMaterial;
		[SerializeField] private Material ghostInvalidMaterial;
		[SerializeField] private Material debugSphereMaterial;

		private HexPlacementSystem placementSystem;
		private TileContentDatabase structureDatabase;
		/// <summary>
		/// Everyone can read this but only the server writes it; the owner reacts to changes only
		/// while enabled.
		/// </summary>
		private readonly NetworkVariable<bool> netIsValidPlacement = new(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

		public bool IsValidPlacement => netIsValidPlacement.Value;

		#endregion

		#region Cache

		public Material DebugSphereMaterial => debugSphereMaterial;
		public TileContentData CurrentStructureData { get; private set; }

		private HexSphere.HexSphere targetPlanetSphere;
		private NetworkPlayer player;
		
		#endregion

		#region Events

		public event Action<TileContentData> OnStructureSelected;

		#endregion

		#region Unity Lifecycle

		private void Awake()
		{
			// Starts disabled so that input hooks and the ghost only exist once OnBegin enables
			// the component.
			enabled = false;
			
			structureDatabase = Database<TileContentDatabase, TileContentID, TileContentData, TileContentDefinition>.Instance;
		}

		/// <summary>
		/// Message from server/owner to initialize this behaviour.
		/// </summary>
		public void Initialize(NetworkPlayer player)
		{
			// Other clients skip this and keep a null planet and player; the server's refunds use
			// the player set here.
			if (IsOwner || IsServer)
			{
				targetPlanetSphere = PlayerManager.Instance.GetPlayerPlanet(OwnerClientId).HexSphere;
				enabled = false;
				this.player = player;
			}
		}

		public override void OnNetworkDespawn()
		{
			base.OnNetworkDespawn();
		}

		#endregion

		#region NetActionBehaviour Overrides

		public override void OnBegin()
		{
			base.OnBegin();
			enabled = true;
			// The build action stays unfinished until it is interrupted or finished.
			IsDone = false;
		}
		public override void OnInterrupt()
		{
			base.OnInterrupt();
			enabled = false;
			IsDone = true;
		}
		public override void OnFinish()
		{
			base.OnFinish();
			enabled = false;
			IsDone = true;
		}
		#endregion

		#region MonoBehaviour

		private void OnEnable()
		{
			// Only the owner of a spawned object sets up the local ghost and input; every other
			// instance returns here.
			if (!IsSpawned || !IsOwner) return;

			DLogger.LogDev("Build Mode Enabled", this, LogCategory);

			// A new placement system is made on every enable and cleared again in OnDisable.
			placementSystem = new HexPlacementSystem(this, ghostMaterial, ghostInvalidMaterial);

			InputManager.Instance.RegisterActionCallback(new string[] { "Action_Primary", "Action_Secondary" }, OnActionStarted, InputActionPhase.Started);
			InputManager.Instance.RegisterActionCallback(new string[] { "Action_Primary", "Action_Secondary" }, OnActionCanceled, InputActionPhase.Canceled);
			InputManager.Instance.RegisterActionCallback(new string[] { "Action_Primary", "Action_Secondary" }, OnActionPerformed, InputActionPhase.Performed);
			InputManager.Instance.RegisterActionCallback("Rotate", OnRotate, InputActionPhase.Performed);
			InputManager.Instance.EnableActionMap("BuildMode", true);

			// With nothing selected, the first database entry becomes the default; an earlier
			// selection is instead handed to the new placement system.
			if (!currentStructurePrefab && structureDatabase.AllData.Count > 0)
			{
				SelectStructure(structureDatabase.AllData[0].ID);
			}
			else if (currentStructurePrefab)
			{
				placementSystem.SetSelectedPrefab(currentStructurePrefab);
			}

			// Removed again in OnDisable, so each build session has one handler.
			netIsValidPlacement.OnValueChanged += OnValidPlacementChanged;
		}

		private void OnValidPlacementChanged(bool oldVal, bool newVal)
		{
			placementSystem.UpdateGhostMaterial(newVal);
		}

		private void OnDisable()
		{
			if (!IsSpawned || !IsOwner) return;

			DLogger.LogDev("Build Mode Disabled", this, LogCategory);
			netIsValidPlacement.OnValueChanged -= OnValidPlacementChanged;

			placementSystem?.ClearGhost();
			placementSystem?.Clear();

			// InputManager may already be gone during teardown, so unregistering is skipped then.
			if (InputManager.Instance)
			{
				InputManager.Instance.UnregisterActionCallback(new string[] { "Action_Primary", "Action_Secondary" }, OnActionStarted, InputActionPhase.Started);
				InputManager.Instance.UnregisterActionCallback(new string[] { "Action_Primary", "Action_Secondary" }, OnActionCanceled, InputActionPhase.Canceled);
				InputManager.Instance.UnregisterActionCallback(new string[] { "Action_Primary", "Action_Secondary" }, OnActionPerformed, InputActionPhase.Performed);
				InputManager.Instance.UnregisterActionCallback("Rotate", OnRotate, InputActionPhase.Performed);

				InputManager.Instance.EnableActionMap("BuildMode", false);
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			if (!IsSpawned || !IsOwner) return;

			placementSystem.UpdateHover(targetPlanetSphere);

			// Requests go out every update while a tile is hovered, and the answer arrives later
			// through netIsValidPlacement. IsValidPlacement can therefore still describe the
			// previously hovered tile.
			if (placementSystem.HoveredTile != null && currentStructurePrefab)
			{
				RequestPlacementValidationServerRpc(placementSystem.HoveredTile.Data.ID, currentStructureId);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// An unknown id or a missing prefab is logged and the previous selection is kept. When
		/// called before enabling, placementSystem is null, and the selection is applied on the
		/// next OnEnable.
		/// </summary>
		public void SelectStructure(TileContentID id)
		{
			var structureData = structureDatabase.GetStructureByID(id);

			if (structureData == null || structureData.Prefab == null)
			{
				DLogger.LogDevError($"Failed to select structure {id}. Data or Prefab missing.", this, LogCategory);
				return;
			}

			currentStructureId = id;
			currentStructurePrefab = structureData.Prefab;
			CurrentStructureData = structureData;

			placementSystem?.SetSelectedPrefab(currentStructurePrefab);

			OnStructureSelected?.Invoke(structureData);
		}

		public void PlaceCurrent(HexTile tile, int rotationIndex)
		{
			if (!IsValidPlacement) return;
			if (!currentStructurePrefab) return;

			Place(currentStructureId, tile, rotationIndex);
		}

		public void Place(TileContentID id, HexTile tile, int rotationIndex)
		{
			// TileContentID.None is dropped here and never reaches the server.
			if (id == TileContentID.None) return;
			PlaceServerRpc(id, tile.Data.ID, rotationIndex);
		}

		/// <summary>
		/// The target is the first content, in order, that is either a structure with the selected
		/// id or a pending proxy. If none matches, the last content is used. For example, with
		/// contents [A, B] and B selected, B is removed; with C selected, B is removed too. Content
		/// of any other type sends nothing.
		/// </summary>
		public void RemoveAt(HexTile tile)
		{
			if (tile == null || !tile.HasContent)
				return;

			ITileContent targetContent = null;

			foreach (var content in tile.Contents)
			{
				if (content is IStructure s && s.ID == currentStructureId)
				{
					targetContent = content;
					break;
				}

				if (content is PendingStructureProxy)
				{
					targetContent = content;
					break;
				}
			}

			if (tile.Contents.Count > 0 && targetContent == null)
				targetContent = tile.Contents[^1];

			if (targetContent is IStructure confirmedStructure)
			{
				RemoveServerRpc(tile.Data.ID, confirmedStructure.ID);
			}
			else if (targetContent is PendingStructureProxy pendingProxy)
			{
				RemoveServerRpc(tile.Data.ID, pendingProxy.StructureID);
			}
		}

		/// <summary>
		/// Server only. Each cost is scaled by ratio and rounded, and Mathf.RoundToInt sends halves
		/// to the even number. So quantity 5 at ratio 0.5 refunds 2, while 7 at 0.5 refunds 4.
		/// </summary>
		private void RefundResources(TileContentData data, float ratio)
		{
			if (!IsServer) return;

			foreach (var cost in data.PlacementCosts)
			{
				int refundAmount = Mathf.RoundToInt(cost.quantity * ratio);
				player.PlayerResources.AddResource(cost.itemID, refundAmount, out _);
			}
		}

		#region Input Methods

		/// <summary>
		/// These handlers are registered only while enabled and simply forward input to the
		/// placement system.
		/// </summary>
		private void OnActionStarted(InputAction.CallbackContext context)
		{
			placementSystem.OnActionStarted(context);
		}
		private void OnActionCanceled(InputAction.CallbackContext context)
		{
			placementSystem.OnActionCanceled(context);
		}
		private void OnActionPerformed(InputAction.CallbackContext context)
		{
			placementSystem.OnActionPerformed(context);
		}
		private void OnRotate(InputAction.CallbackContext context)
		{
			placementSystem.OnRotate(context);
		}
		#endregion

		#endregion
	}
}
