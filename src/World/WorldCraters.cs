using System.Collections.Generic;
using UnityEngine;

namespace Falcon.World
{
    /// <summary>
    /// Crater left by an explosion on the ground. None leaves no crater.
    /// </summary>
    public enum CraterSize
    {
        None,
        Small,
        Medium,
        Large
    }

    /// <summary>
    /// Places craters on the terrain and keeps at most MaxCraters of them, removing the oldest
    /// first. The craters are children of this object, so they move with floating-origin shifts.
    /// </summary>
    public class WorldCraters : MonoBehaviour
    {
        /// <summary>
        /// Crater model, scaled per size. When unset, Resources "Effects/Craters/Crater" is used.
        /// </summary>
        public GameObject CraterPrefab;

        /// <summary>
        /// Oldest craters are removed past this count.
        /// </summary>
        public int MaxCraters = 100;

        private static WorldCraters instance;
        private readonly Queue<GameObject> craters = new Queue<GameObject>();

        /// <summary>
        /// The scene's crater manager. One is created when the scene has none.
        /// </summary>
        public static WorldCraters Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<WorldCraters>();
                }
                if (instance == null)
                {
                    instance = new GameObject("WorldCraters").AddComponent<WorldCraters>();
                }
                return instance;
            }
        }

        /// <summary>
        /// Places a crater of the given size at position (Unity space). None places nothing.
        /// </summary>
        public void SpawnCrater(Vector3 position, CraterSize size)
        {
            float diameter = GetDiameter(size);
            if (diameter <= 0f)
            {
                return;
            }

            if (CraterPrefab == null)
            {
                CraterPrefab = Resources.Load<GameObject>("Effects/Craters/Crater");
            }
            GameObject crater = CraterPrefab != null ? Instantiate(CraterPrefab, position, Quaternion.identity) : new GameObject();
            crater.name = "Crater " + size;
            crater.transform.position = position;
            crater.transform.SetParent(transform, true);
            crater.transform.localScale = new Vector3(diameter, Mathf.Max(1f, diameter * 0.2f), diameter);
            craters.Enqueue(crater);

            while (craters.Count > Mathf.Max(0, MaxCraters))
            {
                GameObject oldest = craters.Dequeue();
                if (oldest != null)
                {
                    Destroy(oldest);
                }
            }
        }

        /// <summary>
        /// Crater diameter in metres for a size.
        /// </summary>
        private static float GetDiameter(CraterSize size)
        {
            switch (size)
            {
                case CraterSize.Small: return 4f;
                case CraterSize.Medium: return 8f;
                case CraterSize.Large: return 16f;
                default: return 0f;
            }
        }
    }
}
