/*
 * Spawns clouds in horizontal layers and keeps them around the active camera. InitializeClouds
 * destroys any existing clouds and scatters each layer's clouds over a square with sides of
 * CloudArea at that layer's altitude. Update makes this object follow the camera, drifts the
 * clouds with the wind and wraps them so they stay within that square around it. ClearClouds
 * destroys them all.
 */
#region

using System.Collections.Generic;
using Falcon.Game2;
using UnityEngine;

#endregion

namespace Falcon.World {
    /// <summary>
    ///     Spawns clouds given a set of CloudLayerData.
    /// </summary>
    public class CloudMeshes : MonoBehaviour {
        [SerializeField]
        private List<GameObject> CloudPrefabs;

        public List<CloudLayerData> Layers;

        public float CloudArea;

        private List<CloudLayer> activeLayers;

        /// <summary>
        /// These are default values; halfSize starts at 25000, but InitializeLayer overwrites it
        /// with CloudArea / 2.
        /// </summary>
        public CloudMeshes() {
            CloudPrefabs = new List<GameObject>();
            Layers = new List<CloudLayerData> {
                new() { Altitude = 3000, Count = 20, Scale = 100 },
                new() { Altitude = 8000, Count = 10, Scale = 200 }
            };
            CloudArea = 15000;
            activeLayers = new List<CloudLayer>();
            halfSize = 25000;
        }

        float halfSize;

        void Update() {
            if (FlightGame.Instance != null) {
                if (FlightGame.Instance.Cameras.ActiveCamera != null) {
                    transform.position = FlightGame.Instance.Cameras.ActiveCamera.transform.position;
                }
            }

            // Clouds move only after InitializeClouds has filled activeLayers.
            foreach (var layer in activeLayers) {
                UpdateLayer(layer);
            }
        }

        public void InitializeClouds() {
            foreach (var existing in activeLayers) {
                ClearLayer(existing);
            }

            activeLayers.Clear();

            foreach (var layerData in Layers) {
                var cloudLayer = new CloudLayer(layerData);
                InitializeLayer(cloudLayer);
                activeLayers.Add(cloudLayer);
            }
        }

        public void ClearClouds() {
            foreach (var existing in activeLayers) {
                ClearLayer(existing);
            }

            activeLayers.Clear();
        }

        void ClearLayer(CloudLayer layer) {
            foreach (var cloud in layer.Clouds) {
                Destroy(cloud.gameObject);
            }

            layer.Clouds.Clear();
        }

        void InitializeLayer(CloudLayer layer) {
            // Stored in the field so UpdateLayer wraps with the same extent; a later change to
            // CloudArea takes effect only after InitializeClouds runs again.
            halfSize = CloudArea / 2f;
            layer.Clouds = new List<Transform>(layer.Data.Count);
            for (var i = 0; i < layer.Data.Count; i++) {
                // Prefabs are used in turn: with 3 prefabs, clouds 0..4 use prefabs 0, 1, 2, 0, 1.
                // An empty prefab list makes the modulo throw a divide-by-zero exception.
                var prefab = CloudPrefabs[i % CloudPrefabs.Count];
                var position = new Vector3(
                    Random.Range(-halfSize, halfSize),
                    layer.Data.Altitude,
                    Random.Range(-halfSize, halfSize)
                );
                var rotation = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up);

                var instance = Instantiate(prefab, position, rotation);
                instance.transform.localScale = Vector3.one * layer.Data.Scale;
                layer.Clouds.Add(instance.transform);
            }
        }

        void UpdateLayer(CloudLayer layer) {
            var origin = transform.position;
            foreach (var cloud in layer.Clouds) {
                var position = cloud.position;
                // Without an Environment instance, clouds do not drift but still wrap.
                position += SingletonMonobehaviour<Environment>.Instance != null ? SingletonMonobehaviour<Environment>.Instance.WindVelocityMS * Time.deltaTime : Vector3.zero;
                // Each loop shifts the cloud by the full width until it lies within halfSize of
                // the origin; with halfSize 7500, x = origin - 8000 becomes origin + 7000.
                while (position.x < origin.x - halfSize) {
                    position.x += halfSize * 2;
                }

                while (position.x > origin.x + halfSize) {
                    position.x -= halfSize * 2;
                }

                while (position.z < origin.z - halfSize) {
                    position.z += halfSize * 2;
                }

                while (position.z > origin.z + halfSize) {
                    position.z -= halfSize * 2;
                }

                // Altitude is reset so a vertical wind component never moves clouds off their
                // layer.
                position.y = layer.Data.Altitude;
                cloud.position = position;
            }
        }

        /// <summary>
        /// Pairs a layer's settings with the cloud transforms spawned for it.
        /// </summary>
        private class CloudLayer {
            public List<Transform> Clouds;

            public CloudLayerData Data;

            public CloudLayer(CloudLayerData data) {
                Data = data;
                Clouds = new List<Transform>();
            }
        }
    }
}
