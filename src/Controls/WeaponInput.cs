/*
 * Carries weapon controls: three held-button flags, which Reset clears, and action delegates for
 * one-shot commands, which Reset leaves attached.
 */
using System;
using UnityEngine;

namespace Falcon.Controls
{
    public class WeaponInput
    {
        public bool IsFiring;
        public bool IsFlareFiring;
        public bool IsChaffFiring;
        public Action OnWeaponReleased;
        public Action OnSelectNextWeapon;
        public Action OnSelectPreviousWeapon;
        public Action OnSelectNav;
        public Action OnLockFront;
        public Action OnUnlock;

        public void Reset()
        {
            this.IsFiring = false;
            this.IsFlareFiring = false;
            this.IsChaffFiring = false;
        }
    }
}
