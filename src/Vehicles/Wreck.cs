/*
 * Counts down a wreck's lifetime, then removes the wreck and any navigation obstacle it spawned.
 * At zero, child particle systems are stopped and detached, and the object and obstacle are
 * destroyed on the next Update. The obstacle is a separate root object, so both Update and
 * OnDestroy destroy it explicitly.
 */
using Falcon.World;
using UnityEngine;
using UnityEngine.AI;

namespace Falcon.Vehicles
{
    public class Wreck : MonoBehaviour
    {
        public float TimeToLive = 600;

        private bool isDestroyed;

        private GameObject Obstacle;

        private void Update()
        {
            if (isDestroyed)
            {
                GameObject.Destroy(Obstacle);
                GameObject.Destroy(gameObject);
                Obstacle = null;
            }
            else
            {
                TimeToLive -= Time.deltaTime;
                if (TimeToLive <= 0)
                {
                    var particles = GetComponentsInChildren<ParticleSystem>();
                    foreach (var ps in particles)
                    {
                        ps.Stop();
                        // Detached particles survive the wreck's destruction; Stop halts emission
                        // while live particles play out.
                        ps.transform.SetParent(null);
                    }

                    isDestroyed = true;
                }
            }
        }
        private void OnDestroy()
        {
            //Destroy the obstruction
            if (Obstacle != null)
            {
                GameObject.Destroy(Obstacle);
            }
        }

        public void SpawnObstacle(float obstacleRadius)
        {
            //Spawn a static obstruction
            Obstacle = new GameObject(this.name + " Obstacle");
            Obstacle.AddComponent<FloatingOriginIgnore>();
            Obstacle.transform.position = this.transform.position.ToWorldSpace();
            Obstacle.transform.rotation = this.transform.rotation;
            var obstacle = Obstacle.AddComponent<NavMeshObstacle>();
            obstacle.shape = NavMeshObstacleShape.Capsule;
            obstacle.radius = obstacleRadius;
            // carveOnlyStationary cuts the hole in the NavMesh only while the obstacle is not
            // moving.
            obstacle.carving = true;
            obstacle.carveOnlyStationary = true;
        }
    }
}
