/*
 * Keeps scene name strings in one place so every caller spells them the same way; a field name
 * does not always equal its string value.
 */
using UnityEngine;

namespace Falcon.Constants
{
    public static class GameScenes
    {
        public static readonly string DatabaseMode = "DatabaseMode";
        public static readonly string G2GameEssentials = "GameEssentials";
        public static readonly string G2MainMenu = "MainMenu2";
        public static readonly string G2FlightGame = "FlightGame";
    }
}
