using Falcon.Constants;
using Falcon.Effects;
using UnityEngine;

namespace Falcon.Utilities
{
    /// <summary>
    /// Turns a part of a model into a free-falling physics piece that cleans itself up.
    /// </summary>
    public static class Debris
    {
        /// <summary>
        /// Particle effect attached to a separated piece.
        /// </summary>
        public enum Effect
        {
            None,
            Fire,
            Smoke
        }

        /// <summary>
        /// Mass of a piece that has no Rigidbody of its own.
        /// </summary>
        private const float PieceMass = 50f;

        /// <summary>
        /// Detaches piece (keeping its world pose), moves it to the Debris layer, gives it a
        /// collider if it has none and a Rigidbody with the given linear drag, and starts it with
        /// the velocity inheritFrom has at its position. The piece gets a DebrisPart, which
        /// removes it after its lifetime. A null piece does nothing; a null inheritFrom starts it at
        /// rest.
        /// </summary>
        public static void SeparateAndPhysicalize(GameObject piece, Rigidbody inheritFrom, Effect effect, float drag)
        {
            if (piece == null)
            {
                return;
            }

            Vector3 velocity = inheritFrom != null ? inheritFrom.GetPointVelocity(piece.transform.position) : Vector3.zero;
            Vector3 angularVelocity = inheritFrom != null ? inheritFrom.angularVelocity : Vector3.zero;

            piece.transform.SetParent(null, true);
            if (LayerIDs.Debris.ID >= 0)
            {
                piece.layer = LayerIDs.Debris.ID;
            }
            if (piece.GetComponentInChildren<Collider>() == null)
            {
                piece.AddComponent<BoxCollider>();
            }

            Rigidbody body = piece.GetComponent<Rigidbody>();
            if (body == null)
            {
                body = piece.AddComponent<Rigidbody>();
                body.mass = PieceMass;
            }
            body.isKinematic = false;
            body.useGravity = true;
            body.drag = drag;
            body.velocity = velocity;
            body.angularVelocity = angularVelocity;

            if (effect != Effect.None)
            {
                string path = effect == Effect.Fire ? "Effects/Debris/DebrisFire" : "Effects/Debris/DebrisSmoke";
                GameObject prefab = Resources.Load<GameObject>(path);
                if (prefab != null)
                {
                    Object.Instantiate(prefab, piece.transform, false);
                }
            }

            if (piece.GetComponent<DebrisPart>() == null)
            {
                piece.AddComponent<DebrisPart>().Trail = piece.GetComponentInChildren<FalconTrail>();
            }
        }
    }
}
