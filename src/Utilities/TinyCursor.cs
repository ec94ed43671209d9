using UnityEngine;

namespace Falcon.Utilities
{
    /// <summary>
    /// One place to lock or free the mouse cursor: a locked cursor is also hidden.
    /// </summary>
    public static class TinyCursor
    {
        /// <summary>
        /// Cursor lock state. Setting it shows the cursor unless it is Locked.
        /// </summary>
        public static CursorLockMode LockState
        {
            get => Cursor.lockState;
            set
            {
                Cursor.lockState = value;
                Cursor.visible = value != CursorLockMode.Locked;
            }
        }
    }
}
