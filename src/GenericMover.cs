/*
 * Moves and rotates its object each frame at the set per-second rates, along its own local axes.
 */
using UnityEngine;

namespace Falcon {
    public class GenericMover : MonoBehaviour {
        public Vector3 Translate;

        public Vector3 Rotate;

        void Update() {
            transform.Translate(Translate * Time.deltaTime, Space.Self);
            transform.Rotate(Rotate * Time.deltaTime, Space.Self);
        }
    }
}
