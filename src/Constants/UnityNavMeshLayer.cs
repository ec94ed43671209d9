/*
 * Mirrors UnityLayer for NavMesh areas: each entry looks up the area index by name and derives a
 * one-bit area mask from it, and NavMeshAreaIDs adds an ordered scale of cost values.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Falcon.Constants
{
    public readonly struct UnityNavMeshLayer
    {
        public readonly string Name;
        public readonly int Mask;
        public readonly int ID;

        public UnityNavMeshLayer(string name)
        {
            this.Name = name;
            this.ID = NavMesh.GetAreaFromName(name);
            // Area 3 gives mask 8. For an unknown name GetAreaFromName returns -1, and because C#
            // masks the shift count, 1 << -1 becomes 1 << 31.
            this.Mask = 1 << this.ID;
        }
    }

    public static class NavMeshAreaIDs
    {
        public static readonly UnityNavMeshLayer Walkable = new UnityNavMeshLayer("Walkable");
        public static readonly UnityNavMeshLayer NotWalkable = new UnityNavMeshLayer("Not Walkable");
        public static readonly UnityNavMeshLayer Jump = new UnityNavMeshLayer("Jump");
        public static readonly UnityNavMeshLayer Road = new UnityNavMeshLayer("Road");
        public static readonly UnityNavMeshLayer Airfield = new UnityNavMeshLayer("Airfield");

        /// <summary>
        /// A higher number means stronger avoidance, from 1 for preferred up to 4.
        /// </summary>
        public static readonly int CostReallyAvoid = 4;
        public static readonly int CostAvoid = 3;
        public static readonly int CostNeutral = 2;
        public static readonly int CostPrefer = 1;
    }
}
