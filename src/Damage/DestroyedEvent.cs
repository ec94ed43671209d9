/*
 * Carries a destroyed Damageable together with its DamageSource as one value.
 */
using Falcon.Factions;

namespace Falcon.Damage
{
    public struct DestroyedEvent
    {
        public Damageable Destroyed;
        public DamageSource DamageSource;
    }
}
