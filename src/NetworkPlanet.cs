// A player's planet: holds the synced seed and, on spawn, initializes and generates every planet component from it.
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    public class NetworkPlanet : NetworkBehaviour
    {
        private readonly NetworkVariable<int> netSeed = new(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        private HexSphere.HexSphere hexSphere;
        private PlanetEnergy energyManager;

        /// <summary>
        /// Set by the server before the planet is spawned; every peer generates the same planet from it.
        /// </summary>
        public int Seed
        {
            get => netSeed.Value;
            set => netSeed.Value = value;
        }

        public HexSphere.HexSphere HexSphere => hexSphere ??= GetComponent<HexSphere.HexSphere>();
        public PlanetEnergy EnergyManager => energyManager ??= GetComponent<PlanetEnergy>();
        public PlanetContentManager ContentManager { get; } = new PlanetContentManager();

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            // The hex sphere comes first so it always takes the first values of the shared Random.
            List<IPlanetComponent> components = GetComponentsInChildren<IPlanetComponent>()
                .OrderBy(c => ReferenceEquals(c, HexSphere) ? 0 : 1)
                .Append(ContentManager)
                .ToList();

            foreach (IPlanetComponent component in components)
            {
                component.InitializeComponent(this);
            }

            System.Random rng = new System.Random(Seed);
            foreach (IPlanetComponent component in components)
            {
                component.GenerateComponent(rng, IsServer);
            }

            foreach (IPlanetComponent component in components)
            {
                component.NetworkInitializeComponent(this, IsServer);
            }
        }
    }
}
