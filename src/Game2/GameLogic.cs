using Falcon.Game2.Arena2;
using UnityEngine;

namespace Falcon.Game2
{
    /// <summary>
    /// Scene-wide game state: the loaded map and the arena game.
    /// </summary>
    public class GameLogic : SingletonMonobehaviour<GameLogic>
    {
        public GameMap LoadedMap;
        /// <summary>
        /// The arena game of the scene; the same object as ArenaGame.Instance.
        /// </summary>
        public ArenaGame ArenaGame;
        [Tooltip("Overlay prefab given to the strategic targets of built maps.")]
        public StrategicTarget2Visual TargetVisualPrefab;

        /// <summary>
        /// Builds the scene object holding GameLogic and its ArenaGame, with the target overlay
        /// prefab.
        /// </summary>
        public static GameLogic Build()
        {
            var root = new GameObject("GameLogic");
            root.SetActive(false);
            GameLogic logic = root.AddComponent<GameLogic>();
            logic.ArenaGame = root.AddComponent<ArenaGame>();
            logic.TargetVisualPrefab = ArenaPrefabs.BuildTargetVisual();
            root.SetActive(true);
            return logic;
        }

        /// <summary>
        /// Builds the named map of MapList.json in the scene, replacing a map loaded before.
        /// </summary>
        public GameMap LoadMap(string mapName)
        {
            MapLoader.LoadMapsSafe();
            if (LoadedMap != null)
            {
                // Deactivated first, so its targets leave the static lookups before the new
                // ones, of the same names, join them.
                LoadedMap.gameObject.SetActive(false);
                Destroy(LoadedMap.gameObject);
            }

            LoadedMap = GameMap.Build(MapLoader.Maps[mapName], TargetVisualPrefab);
            return LoadedMap;
        }
    }
}
