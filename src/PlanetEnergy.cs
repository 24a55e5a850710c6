/*
 * Balances a planet's energy on the server: providers and consumers register into sets, and each
 * server frame Update adds BaseProduction to all provider output, subtracts consumer demand,
 * writes the net figure to a server-written network variable that every client may read, and gives
 * each consumer a satisfaction ratio. Register and Unregister calls made on a client are ignored,
 * so clients see only the replicated net value.
 */
using System.Collections.Generic;
using ZenleVia.UnityUtils.Common.Attributes;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class PlanetEnergy : NetworkBehaviour, IPlanetComponent
    {
        public float CurrentEnergyPerSecond => netCurrentEnergyPerSecond.Value;
        /// <summary>
        /// satisfactionRatio is computed only in the server's Update and is not replicated, so on a
        /// client this stays at its initial 1.
        /// </summary>
        public float SatisfactionRatio => satisfactionRatio;

        [field: SerializeField, InfoBox("Base production / sec", InfoBoxAttribute.MessageSeverity.None)]
        public float BaseProduction { get; private set; } = 10f;

        /// <summary>
        /// Subscriptions go straight onto the network variable's OnValueChanged, so handlers
        /// receive old and new net values, and OnNetworkDespawn drops them all.
        /// </summary>
        public event NetworkVariable<float>.OnValueChangedDelegate OnEnergyChanged
        {
            add => netCurrentEnergyPerSecond.OnValueChanged += value;
            remove => netCurrentEnergyPerSecond.OnValueChanged -= value;
        }

        private readonly NetworkVariable<float> netCurrentEnergyPerSecond = new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        private float totalProduction;
        private float totalDemand;
        private float satisfactionRatio = 1f;

        private HashSet<IEnergyProvider> energyProviders = new HashSet<IEnergyProvider>();
        private HashSet<IEnergyConsumer> energyConsumers = new HashSet<IEnergyConsumer>();

        public void InitializeComponent(NetworkPlanet planet) { }

        public void NetworkInitializeComponent(NetworkPlanet planet, bool isServer)
        {
            if (IsServer)
            {
                netCurrentEnergyPerSecond.Value = 0f;
            }
        }

        public void RegisterProvider(IEnergyProvider provider)
        {
            if (!IsServer)
                return;

            // Only set membership lasts here: Update re-sums totalProduction from the sets every
            // frame, overwriting this increment.
            if (energyProviders.Add(provider))
            {
                totalProduction += provider.EnergyProductionPerSecond;
            }
        }

        public void UnregisterProvider(IEnergyProvider provider)
        {
            if (!IsServer)
                return;

            if (energyProviders.Remove(provider))
            {
                totalProduction -= provider.EnergyProductionPerSecond;
            }
        }

        public void RegisterConsumer(IEnergyConsumer consumer)
        {
            if (!IsServer)
                return;

            if (energyConsumers.Add(consumer))
            {
                totalDemand += consumer.EnergyDemandPerSecond;
            }
        }

        public void UnregisterConsumer(IEnergyConsumer consumer)
        {
            if (!IsServer)
                return;

            if (energyConsumers.Remove(consumer))
            {
                totalDemand -= consumer.EnergyDemandPerSecond;
            }
        }

        private void Update()
        {
            if (!IsServer)
                return;

            // BaseProduction is counted even with no providers registered, so a planet always has
            // some supply.
            float production = BaseProduction;

            foreach (var provider in energyProviders)
            {
                production += provider.EnergyProductionPerSecond;
            }

            float demand = 0f;
            foreach (var consumer in energyConsumers)
            {
                demand += consumer.EnergyDemandPerSecond;
            }

            totalProduction = production;
            totalDemand = demand;

            // For example production 10 against demand 40 gives 0.25, surplus clamps to 1, and
            // zero demand gives 1 without dividing.
            satisfactionRatio = totalDemand <= 0f
                ? 1f
                : Mathf.Clamp01(totalProduction / totalDemand);

            // The net value goes negative when demand exceeds production.
            netCurrentEnergyPerSecond.Value = totalProduction - totalDemand;

            foreach (var consumer in energyConsumers)
            {
                consumer.EnergySatisfactionRatio = satisfactionRatio;
            }
        }
        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();

            // Nulling the delegate removes every subscriber, including those added through
            // OnEnergyChanged, so they must subscribe again after a later spawn.
            netCurrentEnergyPerSecond.OnValueChanged = null;
        }
    }
}
