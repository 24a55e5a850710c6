/*
 * Keeps a piece of tile content on a hex tile of a networked planet, placed by the server and
 * mirrored on the clients. On the server, Place spawns the network object, parents it to the
 * planet, writes tile, content, planet and facing index into server-written network variables,
 * then positions, scales and turns it and sends an RPC to every peer but the server. Clients
 * finish the job in WaitAndSetParent, which waits each frame until the planet and its tiles exist,
 * then joins the tile and calls OnPlaced. A client joining later reads the network variables on
 * spawn and starts the same coroutine. Subclasses hook in through OnPlaced, ScaleToTile and the
 * placement-rule methods.
 */
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using System.Collections;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public abstract class NetworkTileContentBase : NetworkBehaviour, INetworkedTileContent
    {
        /// <summary>
        /// The -1 default means the content was never placed on a tile with a planet, and
        /// OnNetworkSpawn relies on it.
        /// </summary>
        NetworkVariable<int> netTileID = new(-1, readPerm: NetworkVariableReadPermission.Everyone, writePerm: NetworkVariableWritePermission.Server);
        NetworkVariable<TileContentID> netID = new(writePerm: NetworkVariableWritePermission.Server);
        NetworkVariable<ulong> netPlanetId = new(writePerm: NetworkVariableWritePermission.Server);
        protected NetworkVariable<int> netFacingNeighborIndex = new(-1, writePerm: NetworkVariableWritePermission.Server);

        /// <summary>
        /// Holds the ID from Initialize until Place copies it into netID; the ID property reads the
        /// network copy, so it stays default before placement.
        /// </summary>
        TileContentID _id;

        [field: SerializeField]
        public PlacementRules PlacementRules { get; protected set; }
        public int FacingNeighborIndex { get; protected set; } = -1;

		public TileContentID ID
		{
			get => netID.Value;
			private set => netID.Value = value;
		}
		public HexTile ParentTile { get; protected set; }
        public NetworkPlanet Planet => ParentTile.Planet;

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            // A late joiner gets the network variables already set but missed the placement RPC,
            // so it rebuilds from them instead.
            if (IsClient && netTileID.Value != -1)
                ReconstructLateJoin();
        }

        protected virtual void ReconstructLateJoin()
        {
            // The planet may not be spawned yet on this client; a null planet or tile leaves scale 0
            // and the coroutine keeps waiting, then takes the tile's radius.
            NetworkPlanet planet = NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(netPlanetId.Value, out var obj)
                ? obj.GetComponent<NetworkPlanet>()
                : null;

            var tile = planet != null && planet.HexSphere.TryGetTile(netTileID.Value, out var t)
                ? t
                : null;

            float scale = tile != null ? tile.GetRadius() : 0f;

            StartCoroutine(WaitAndSetParent(
                netTileID.Value,
                netPlanetId.Value,
                transform.localPosition,
                transform.localRotation,
                scale
            ));
        }

        public void Initialize(TileContentID id)
        {
            this._id = id;
        }

        public virtual void Place(PlacementContext ctx)
        {
            if (ctx == null)
                return;

            ParentTile = ctx.Tile;

            // Only with a planet is the object spawned and its network variables written, after
            // Spawn; without one the content is placed locally only.
            if (ctx.Tile.Planet != null)
            {
                NetworkObject.Spawn();

                NetworkObject.TrySetParent(ctx.Tile.Planet.transform);

                netTileID.Value = ctx.Tile.Data.ID;
                netID.Value = _id;
                netPlanetId.Value = ctx.Tile.Planet.NetworkObjectId;
                netFacingNeighborIndex.Value = ctx.FacingNeighborIndex;
            }

            transform.localPosition = ctx.Tile.LocalPosition;

            var tileRadius = ParentTile.GetRadius();
            ScaleToTile(tileRadius);

            var neighbors = ctx.Tile.Neighbors;
            int n = neighbors != null ? neighbors.Count : 0;
            // The modulo wraps an index past the neighbor count: index 7 with 6 neighbors gives 1.
            // A negative index stays negative, and RotateToNeighbor then falls back to the tile's
            // own rotation. The network variable keeps the unwrapped value.
            var safeIndex = n > 0 ? (ctx.FacingNeighborIndex % n) : 0;

			RotateToNeighbor(safeIndex);

            OnPlaced(ctx);

            // OnPlaced runs before the content joins the tile's content list.
            ParentTile.AddContent(this);

            // Only a spawned content, on a tile with a planet, tells the clients.
            if (ctx.Tile.Planet != null)
                SetParentClientRpc(
                ctx.Tile.Data.ID,
                ctx.Tile.Planet.NetworkObjectId,
                transform.localPosition,
                transform.localRotation,
				tileRadius
            );
        }

        /// <summary>
        /// Scales uniformly by the tile radius, so a radius of 0.5 gives a scale of 0.5 on each
        /// axis.
        /// </summary>
        protected virtual void ScaleToTile(float tileRadius) => transform.localScale = Vector3.one * tileRadius;

        [Rpc(SendTo.NotServer)]
        void SetParentClientRpc(int tileID, ulong planetID, Vector3 localPosition, Quaternion localRotation, float scale)
        {
            StartCoroutine(WaitAndSetParent(tileID, planetID, localPosition, localRotation, scale));
        }

        /// <summary>
        /// The loop stops once the planet is spawned and its tile list holds more than tileID
        /// entries, and it ends early if this component is destroyed while waiting. A scale of 0 or
        /// less, as a late joiner passes when the tile wasn't ready, falls back to the tile's own
        /// radius.
        /// </summary>
        IEnumerator WaitAndSetParent(int tileID, ulong planetID, Vector3 localPosition, Quaternion localRotation, float scale)
        {
            NetworkPlanet planet;
            do
            {
                planet = NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(planetID, out var networkObject)
                    ? networkObject.GetComponent<NetworkPlanet>()
                    : null;

                if (this == null)
                    yield break;

                yield return null;
            }
            while (planet == null || planet.HexSphere.Tiles == null || planet.HexSphere.Tiles.Count() <= tileID);

            if (planet.HexSphere.TryGetTile(tileID, out HexTile tile))
            {
                ParentTile = tile;

                // The check stops the same content from being added twice if this coroutine runs
                // more than once.
                if (!ParentTile.Contents.Contains(this))
                    ParentTile.AddContent(this);

                transform.SetLocalPositionAndRotation(localPosition, localRotation);

                ScaleToTile(scale > 0f ? scale : tile.GetRadius());

				OnPlaced(ReconstructPlacementContextClient());
            }
        }

        protected virtual PlacementContext ReconstructPlacementContextClient()
        {
            if (ParentTile == null)
                return null;

            // Clients take the facing index from the network variable, because this path never
            // sets the local FacingNeighborIndex.
            return MakePlacementContext(ParentTile, netFacingNeighborIndex.Value);
		}

        protected virtual void OnPlaced(PlacementContext ctx) { }
        public virtual void OnRemove() { }
        public virtual void OnNeighborTileChanged(HexTile neighborTile) { }

        /// <summary>
        /// Stores the index even with no tile. The neighbor direction is projected onto the tile's
        /// tangent plane, so forward runs along the surface and up is the tile normal; a zero
        /// projection leaves the rotation unchanged. An index out of range uses the tile's own
        /// rotation.
        /// </summary>
        public virtual void RotateToNeighbor(int index)
        {
            FacingNeighborIndex = index;

            if (ParentTile == null)
                return;

            // Rotate toward a neighboring tile
            if (ParentTile.Neighbors != null && index >= 0 && index < ParentTile.Neighbors.Count)
            {
                var targetTile = ParentTile.Neighbors[index];

                Vector3 normal = ParentTile.Normal;
                Vector3 toTarget = (targetTile.WorldPosition - ParentTile.WorldPosition).normalized;

                toTarget = Vector3.ProjectOnPlane(toTarget, normal).normalized;

                if (toTarget != Vector3.zero)
                    transform.rotation = Quaternion.LookRotation(toTarget, normal);
            }
            else
            {
                // Fallback: align with the tile’s tangent rotation
                transform.rotation = ParentTile.WorldRotation;
            }
        }

        /// <summary>
        /// Without rules any tile is accepted and capacity is not checked. Otherwise the rules see
        /// the current FacingNeighborIndex.
        /// </summary>
        public virtual bool CanPlace(HexTile tile)
        {
            if (PlacementRules == null)
                return true;

            bool placementOk = PlacementRules.CanPlace(new PlacementContext(tile, this, FacingNeighborIndex));
            bool capacityOk = tile.CanHoldContent(this);

            return placementOk && capacityOk;
        }

		public virtual bool CanPlace(PlacementContext ctx)
		{
			if (PlacementRules == null)
                return true;

            return PlacementRules.CanPlace(ctx) && ctx.Tile.CanHoldContent(ctx.Content);
        }

        public virtual bool CanCoexist(ITileContent self, ITileContent other)
        {
            if (PlacementRules == null)
                return true;

            return PlacementRules.CanCoexist(self, other);
        }

		public virtual PlacementContext MakePlacementContext(HexTile tile, int rotationIndex)
		{
			return new PlacementContext(tile, this, rotationIndex);
		}

		public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();

            // ParentTile is null for content that never reached a tile.
            ParentTile?.RemoveContent(this);
        }
    }
}
