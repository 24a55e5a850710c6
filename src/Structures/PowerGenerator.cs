// A structure that adds a fixed energy production to its planet while placed.
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class PowerGenerator : Structure, IEnergyProvider
    {
        [SerializeField] private float energyProduction = 20f;

        public float EnergyProductionPerSecond => energyProduction;

        protected override void OnPlaced(PlacementContext ctx)
        {
            base.OnPlaced(ctx);
            // Only the server keeps the energy balance; clients are ignored by RegisterProvider.
            Planet.EnergyManager.RegisterProvider(this);
        }

        public override void OnRemove()
        {
            base.OnRemove();
            Planet.EnergyManager.UnregisterProvider(this);
        }
    }
}
