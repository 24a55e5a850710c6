// A player's network object: links its resources and planet and initializes its player components on spawn.
using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    public class NetworkPlayer : NetworkBehaviour
    {
        private PlayerResources playerResources;

        public PlayerResources PlayerResources => playerResources ??= GetComponent<PlayerResources>();
        public NetworkPlanet PlayerPlanet => PlayerManager.Instance.GetPlayerPlanet(OwnerClientId);

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            foreach (INetworkPlayerComponent component in GetComponents<INetworkPlayerComponent>())
            {
                component.Initialize(this);
            }
        }
    }
}
