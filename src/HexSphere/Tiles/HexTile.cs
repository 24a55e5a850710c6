// One tile of a planet at run time: its data, neighbours, contents and place in the world.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere.Tiles
{
    public class HexTile
    {
        public TileData Data { get; }
        public NetworkPlanet Planet { get; }
        public IReadOnlyList<HexTile> Neighbors => neighbors;
        public bool IsDestroyed { get; set; }
        public IReadOnlyList<ITileContent> Contents => contents;
        public bool HasContent => contents.Count > 0;

        // Top of the tile in planet space, where the chunk mesh draws it.
        public Vector3 LocalPosition => Data.CenterPosition.normalized * TopRadius;
        public Vector3 WorldPosition => Planet != null ? Planet.transform.TransformPoint(LocalPosition) : LocalPosition;
        public Vector3 Normal => (Planet != null ? Planet.transform.rotation : Quaternion.identity) * Data.CenterPosition.normalized;
        public Quaternion WorldRotation => Quaternion.FromToRotation(Vector3.up, Normal);

        private float TopRadius => Data.CenterPosition.magnitude + Data.Height;

        private HexTile[] neighbors = Array.Empty<HexTile>();
        private readonly List<ITileContent> contents = new();

        public HexTile(TileData data, NetworkPlanet planet)
        {
            Data = data;
            Planet = planet;
        }

        public void SetNeighbors(HexTile[] neighbors) => this.neighbors = neighbors;

        // Planet-space distance from the top centre to a top corner.
        public float GetRadius() => Vector3.Distance(LocalPosition, Data.CornerVertices[0].normalized * TopRadius);

        public void AddContent(ITileContent content)
        {
            contents.Add(content);
            if (Planet != null && Planet.ContentManager != null)
                Planet.ContentManager.RegisterContent(content);
        }

        public void RemoveContent(ITileContent content)
        {
            contents.Remove(content);
            if (Planet != null && Planet.ContentManager != null)
                Planet.ContentManager.UnregisterContent(content);
        }

        public bool CanHoldContent(ITileContent content)
        {
            foreach (var c in contents)
            {
                if (!content.CanCoexist(content, c) || !c.CanCoexist(c, content))
                    return false;
            }
            return true;
        }

        // Appends the contents of type T to results and returns how many were found.
        public int GetContentsOfType<T>(List<T> results)
        {
            int count = 0;
            foreach (var c in contents)
            {
                if (c is T typed)
                {
                    results.Add(typed);
                    count++;
                }
            }
            return count;
        }
    }
}
