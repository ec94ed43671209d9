using System.Collections.Generic;
using Falcon.World;
using UnityEngine;

namespace Falcon.Effects
{
    /// <summary>
    /// A smoke trail: while emitting it drops a point every PointInterval seconds at its position;
    /// each point fades after PointParams.TimeToLive seconds. With DestroyWhenFinished it removes
    /// its object once it has stopped emitting and its last point has faded.
    /// </summary>
    public class FalconTrail : MonoBehaviour
    {
        /// <summary>Lifetime and shape of each point.</summary>
        public FalconTrailPointParams PointParams = new FalconTrailPointParams { TimeToLive = 3f };
        /// <summary>Seconds between two points.</summary>
        public float PointInterval = 0.05f;
        /// <summary>When set, the object is destroyed once the trail has faded.</summary>
        public bool DestroyWhenFinished { get; set; }
        /// <summary>True while new points are added.</summary>
        public bool IsEmitting { get; private set; } = true;

        private readonly List<(Vector3 position, float age)> points = new List<(Vector3, float)>();
        private float sinceLastPoint;

        /// <summary>Positions of the living points, oldest first.</summary>
        public IEnumerable<Vector3> Points
        {
            get
            {
                foreach (var point in points)
                {
                    yield return point.position;
                }
            }
        }

        /// <summary>Starts or stops adding points.</summary>
        public void SetEmitting(bool isEmitting)
        {
            IsEmitting = isEmitting;
        }

        private void OnEnable()
        {
            FloatingOrigin.OnOriginShiftFinished += OnOriginShift;
        }

        private void OnDisable()
        {
            FloatingOrigin.OnOriginShiftFinished -= OnOriginShift;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            for (int i = points.Count - 1; i >= 0; i--)
            {
                float age = points[i].age + dt;
                if (age >= PointParams.TimeToLive)
                {
                    points.RemoveAt(i);
                }
                else
                {
                    points[i] = (points[i].position, age);
                }
            }

            sinceLastPoint += dt;
            if (IsEmitting && sinceLastPoint >= PointInterval)
            {
                sinceLastPoint = 0f;
                points.Add((transform.position, 0f));
            }

            if (DestroyWhenFinished && !IsEmitting && points.Count == 0)
            {
                Destroy(gameObject);
            }
        }

        private void OnOriginShift(Vector3 offset)
        {
            for (int i = 0; i < points.Count; i++)
            {
                points[i] = (points[i].position + offset, points[i].age);
            }
        }
    }
}
