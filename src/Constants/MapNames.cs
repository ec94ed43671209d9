/*
 * Holds the name string of the single map listed here.
 */
using UnityEngine;

namespace Falcon.Constants
{
    public static class MapNames
    {
        public static readonly string ActionIsland = "ActionIsland";
    }
}
