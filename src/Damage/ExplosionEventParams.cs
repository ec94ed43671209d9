namespace Falcon.Damage
{
    /// <summary>
    /// Payload of Explosion.OnExplosion: the blast and the damage it carries.
    /// </summary>
    public class ExplosionEventParams
    {
        /// <summary>
        /// The blast.
        /// </summary>
        public Explosion Explosion;

        /// <summary>
        /// The damage the blast deals at its centre.
        /// </summary>
        public DamageSource DamageSource;

        /// <summary>
        /// Pairs a blast with its damage.
        /// </summary>
        public ExplosionEventParams(Explosion explosion, DamageSource damageSource)
        {
            Explosion = explosion;
            DamageSource = damageSource;
        }
    }
}
