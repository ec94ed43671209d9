using Falcon.Factions;
using Falcon.World;
using UnityEngine;

namespace Falcon.Targeting
{
    /// <summary>
    /// Something sensors, weapons and the HUD can aim at: its type, faction, position and
    /// velocity. Disabling the component makes it untargetable.
    /// </summary>
    public class Target : MonoBehaviour, IFriendOrFoe
    {
        /// <summary>
        /// The kind of target.
        /// </summary>
        public TargetType TargetType = TargetType.Vehicle;

        /// <summary>
        /// Marked targets are always reported (mission targets, player aircraft).
        /// </summary>
        public bool IsImportant;

        /// <summary>
        /// Set once the target has been destroyed or disabled.
        /// </summary>
        public bool IsDestroyed;

        /// <summary>
        /// Set when the target is critically damaged.
        /// </summary>
        public bool IsCriticalHP;

        /// <summary>
        /// True for targets that never move.
        /// </summary>
        public bool IsStatic;

        [SerializeField]
        private string faction = "";

        [SerializeField]
        private Coalition coalition = Coalition.Neutral;

        /// <summary>
        /// Offset of the aim point from the transform, in local space.
        /// </summary>
        [SerializeField]
        private Vector3 centerOffset = Vector3.zero;

        private Rigidbody body;
        private Vector3 lastPosition;
        private Vector3 measuredVelocity;

        /// <summary>
        /// Name of the owning faction (key of FactionLoader.FactionsByName).
        /// </summary>
        public string Faction => faction;

        /// <summary>
        /// Side of the owning faction.
        /// </summary>
        public Coalition Coalition => coalition;

        /// <summary>
        /// Sensor signature, normal (all 1) until InitializeSignature.
        /// </summary>
        public SignatureData Signature { get; private set; } = new SignatureData();

        /// <summary>
        /// The rigidbody this target moves with, or null.
        /// </summary>
        public Rigidbody Rigidbody => body;

        /// <summary>
        /// Aim point in Unity (scene) space.
        /// </summary>
        public Vector3 Position => transform.TransformPoint(centerOffset);

        /// <summary>
        /// The rigidbody's velocity, or without one the velocity measured from movement.
        /// </summary>
        public Vector3 Velocity => body != null ? body.velocity : measuredVelocity;

        /// <summary>
        /// Takes the faction's name and coalition; null makes the target neutral.
        /// </summary>
        public void SetFaction(JFaction newFaction)
        {
            faction = newFaction != null ? newFaction.Name : "";
            coalition = newFaction != null ? newFaction.Coalition : Coalition.Neutral;
        }

        /// <summary>
        /// Sets the aim point as a local offset from the transform.
        /// </summary>
        public void SetTargetCenterPosition(Vector3 localOffset)
        {
            centerOffset = localOffset;
        }

        /// <summary>
        /// Sets the sensor signature; null restores the normal one.
        /// </summary>
        public void InitializeSignature(SignatureData signature)
        {
            Signature = signature ?? new SignatureData();
        }

        /// <summary>
        /// True for aircraft types.
        /// </summary>
        public static bool IsAirTarget(TargetType type)
        {
            return type == TargetType.Fighter || type == TargetType.Attacker || type == TargetType.Bomber;
        }

        /// <summary>
        /// True for types that shoot at aircraft: air-defence guns and missiles, and fighters.
        /// </summary>
        public static bool IsAntiAir(TargetType type)
        {
            return type == TargetType.AAA || type == TargetType.SAM || type == TargetType.Fighter;
        }

        private void Awake()
        {
            body = GetComponentInParent<Rigidbody>();
            lastPosition = transform.position;
        }

        private void Start()
        {
            // Catches a rigidbody added after this component during setup.
            if (body == null)
            {
                body = GetComponentInParent<Rigidbody>();
            }
        }

        private void OnEnable()
        {
            FloatingOrigin.OnOriginShiftStart += OnOriginShift;
        }

        private void OnDisable()
        {
            FloatingOrigin.OnOriginShiftStart -= OnOriginShift;
        }

        private void LateUpdate()
        {
            Vector3 position = transform.position;
            if (Time.deltaTime > 0f)
            {
                measuredVelocity = (position - lastPosition) / Time.deltaTime;
            }
            lastPosition = position;
        }

        private void OnOriginShift(Vector3 offset)
        {
            lastPosition += offset;
        }
    }
}
