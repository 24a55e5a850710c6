using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	public class PlanetAtmosphereController : MonoBehaviour, IPlanetComponent
	{
		[SerializeField] MeshRenderer atmosphereMeshRenderer;
		/// <summary>
		/// At 1.2 on a radius-10 planet the atmosphere reaches radius 12.
		/// </summary>
		[SerializeField] float atmosphereHeightMultiplier = 1.2f; // How far outer sphere extends beyond planet

		NetworkPlanet planet;

		public void InitializeComponent(NetworkPlanet planet) => this.planet = planet;

		public void GenerateComponent(System.Random _, bool isServer)
		{
			float planetRadius = planet.HexSphere.Radius;

			// Scale atmosphere mesh to match outer surface (atmosphere covers the full sphere including planet)
			atmosphereMeshRenderer.transform.localScale = Vector3.one * planetRadius * 2f * atmosphereHeightMultiplier;

			// Pass radius to material via MaterialPropertyBlock
			MaterialPropertyBlock propertyBlock = new();
			// Reads the existing block first so values set elsewhere are not wiped.
			atmosphereMeshRenderer.GetPropertyBlock(propertyBlock);
			propertyBlock.SetFloat("_PlanetRadius", planetRadius);
			propertyBlock.SetFloat("_AtmosphereRadius", planetRadius * atmosphereHeightMultiplier);
			atmosphereMeshRenderer.SetPropertyBlock(propertyBlock);
		}

		/// <summary>
		/// Sent every frame because the planet may move and the shader needs its world position.
		/// </summary>
		void Update()
		{
			// Update planet position in shader
			Vector3 planetPosition = planet.transform.position;

			MaterialPropertyBlock propertyBlock = new();
			atmosphereMeshRenderer.GetPropertyBlock(propertyBlock);
			propertyBlock.SetVector("_PlanetPosition", planetPosition);

			atmosphereMeshRenderer.SetPropertyBlock(propertyBlock);
		}
	}
}
