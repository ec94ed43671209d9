/*
 * Wraps a named Unity layer together with its layer index and bit mask, looked up once in the
 * constructor, and exposes the project's layers as static fields. The mask is for physics queries
 * and can be ORed with other masks, while the ID is the single layer index.
 */
using UnityEngine;

namespace Falcon.Constants
{
    public readonly struct UnityLayer
    {
        public readonly string Name;
        public readonly int Mask;
        public readonly int ID;

        public UnityLayer(string name)
        {
            this.Name = name;
            // GetMask sets the bit for the named layer; a name the project does not define gives a
            // mask of 0, and NameToLayer gives an ID of -1.
            this.Mask = LayerMask.GetMask(name);
            this.ID = LayerMask.NameToLayer(name);
        }
    }

    public static class LayerIDs
    {
        public static readonly UnityLayer Default = new UnityLayer("Default");
        public static readonly UnityLayer Terrain = new UnityLayer("Terrain");
        public static readonly UnityLayer Water = new UnityLayer("Water");
        public static readonly UnityLayer Hitbox = new UnityLayer("Hitbox");
        public static readonly UnityLayer EasyHitbox = new UnityLayer("EasyHitbox");
        public static readonly UnityLayer Physics = new UnityLayer("Physics");
        public static readonly UnityLayer Aircraft = new UnityLayer("Aircraft");
        public static readonly UnityLayer Debris = new UnityLayer("Debris");
        public static readonly UnityLayer Building = new UnityLayer("Building");
        public static readonly UnityLayer Weapon = new UnityLayer("Weapon");
        public static readonly UnityLayer Map = new UnityLayer("Map");
        public static readonly UnityLayer UI = new UnityLayer("UI");
        public static readonly UnityLayer Sensors = new UnityLayer("Sensors");
        public static readonly UnityLayer Countermeasure = new UnityLayer("Countermeasure");

    }
}
