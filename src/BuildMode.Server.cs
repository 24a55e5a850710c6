// Server half of BuildMode: the RPCs that validate, place and remove structures.
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	public partial class BuildMode
	{
		/// <summary>
		/// Runs on the server. The answer is not returned, because the RPC is void; it is stored in
		/// netIsValidPlacement instead. The check uses the prefab asset and the bare tile, with no
		/// rotation or placement context.
		/// </summary>
		[Rpc(SendTo.Server)]
		private void RequestPlacementValidationServerRpc(int tileId, TileContentID structureId)
		{
			var data = structureDatabase.GetStructureByID(structureId);
			var tile = targetPlanetSphere.GetTile(tileId);

			// The null-conditional makes a missing structure or prefab give false before CanPlace
			// or CanPay is reached.
			netIsValidPlacement.Value = tile != null && data?.Prefab != null && data.Prefab.CanPlace(tile) && CanPay(data);
		}

		[Rpc(SendTo.Server)]
		private void PlaceServerRpc(TileContentID structureId, int tileId, int rotationIndex)
		{
			var data = structureDatabase.GetStructureByID(structureId);
			var tile = targetPlanetSphere.GetTile(tileId);
			if (data?.Prefab == null || tile == null)
			{
				DLogger.LogDevError($"Cannot place {structureId} on tile {tileId}: structure data, prefab or tile missing.", this, LogCategory);
				return;
			}

			// Affordability is checked before any copy is instantiated, so an unaffordable request
			// creates nothing.
			if (!CanPay(data))
			{
				DLogger.LogDev($"Not enough resources to place {structureId}.", this, LogCategory);
				return;
			}

			// The copy is validated with its own IO-aware context; a refused copy is thrown away
			// before anything is paid.
			var instance = Instantiate(data.Prefab);
			var ctx = instance.MakePlacementContext(tile, rotationIndex);
			if (!instance.CanPlace(ctx))
			{
				Destroy(instance.gameObject);
				return;
			}

			// Costs are withdrawn only after the copy has passed CanPlace, and before Initialize
			// and Place run.
			foreach (var cost in data.PlacementCosts)
				player.PlayerResources.WithdrawResource(cost.itemID, cost.quantity);

			instance.Initialize(structureId);
			instance.Place(ctx);
		}

		[Rpc(SendTo.Server)]
		private void RemoveServerRpc(int tileId, TileContentID structureId)
		{
			var tile = targetPlanetSphere.GetTile(tileId);
			if (tile == null)
				return;

			// Only the first content matching the ID is removed, even if the tile holds several.
			ITileContent target = null;
			foreach (var content in tile.Contents)
			{
				// A match is either a networked content with this ID or a pending proxy with this
				// StructureID.
				if ((content is INetworkedTileContent networked && networked.ID == structureId)
					|| (content is PendingStructureProxy proxy && proxy.StructureID == structureId))
				{
					target = content;
					break;
				}
			}
			if (target == null)
				return;

			// OnRemove runs before the refund and before the object is despawned or destroyed.
			target.OnRemove();

			var data = structureDatabase.GetStructureByID(structureId);
			// The refund passes a factor of 0.5. An ID with no database entry is removed without
			// any refund.
			if (data != null)
				RefundResources(data, 0.5f);

			// Despawning removes a networked content from its tile (OnNetworkDespawn); anything
			// else is taken off the tile here.
			if (target is NetworkBehaviour behaviour && behaviour.IsSpawned)
			{
				behaviour.NetworkObject.Despawn(true);
			}
			else
			{
				tile.RemoveContent(target);
				if (target is Component component)
					Destroy(component.gameObject);
			}
		}

		/// <summary>
		/// Every cost stack must be held. Empty PlacementCosts gives true, so a free structure is
		/// always affordable.
		/// </summary>
		private bool CanPay(TileContentData data)
		{
			foreach (var cost in data.PlacementCosts)
			{
				if (!player.PlayerResources.HasResource(cost.itemID, cost.quantity))
					return false;
			}
			return true;
		}
	}
}
