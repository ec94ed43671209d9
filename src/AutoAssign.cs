/*
 * Writes a console line naming the source object, the reference and the target field; SetDirty has
 * an empty body.
 */
using UnityEngine;

namespace Falcon {
    public static class AutoAssign {
        public static void Log(GameObject source, string reference, string assignedToField) {
            Debug.Log($"{source}: Auto assigned {reference} to {assignedToField}.");
        }

        public static void SetDirty(Object target) {
        }
    }
}
