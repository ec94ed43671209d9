/*
 * Gives cameras one uniform view of anything they can follow: position, basis vectors, velocity,
 * speed, acceleration and G, plus optional view-target and flyby-focus transforms. Each enabled
 * instance registers itself in a static list for its ViewType, and the static getters cycle
 * through those lists with wrap-around. Stats come either from UpdateStats or, with
 * AutoPopulateStats set, from FixedUpdate. FixedUpdate reads the Rigidbody, or estimates motion
 * from position changes when there is no Rigidbody.
 */
using System.Collections.Generic;
using UnityEngine;

using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.Stores;
using Falcon.World;

namespace Falcon
{
    public class Viewable : MonoBehaviour, IAutoReferenceAssignable
    {
        [SerializeField]
        ViewType viewType;
        public ViewType ViewType { get { return viewType; } }

        [SerializeField]
        Transform viewTarget;

        [SerializeField]
        Transform flybyFocus;
        [SerializeField]
        [Tooltip( "When true, this will try to automatically derive position, velocity, rotation. It's betterfor something to fill this in automatically since it'll know more about its own position." )] 
        public bool AutoPopulateStats;
        public float MinimumDistance = 15f;

        public bool HasHardpointCameras { get => HardpointCameras.Count > 0; }
        [SerializeField]
        private List<Transform> hardpointCameras = new List<Transform>();
        public List<Transform> HardpointCameras { get => hardpointCameras; }

        public Transform Transform { get; private set; }
        public Rigidbody Rigidbody { get; private set; }
        public Target Target { get; private set; }
        public UniAircraft UniAircraft { get { return uniAircraft; } }
        public Munition Munition { get { return munition; } }

        public Vector3 Forward { get; private set; }
        public Vector3 Up { get; private set; }
        public Vector3 Position { get; private set; }
        /// <summary>
        /// Falls back to this object's own transform when no flyby focus has been assigned in the
        /// inspector or through SetFlybyFocus.
        /// </summary>
        public Transform FlybyFocus
        {
            get {
                if ( !hasFlybyFocus ) return transform;
                return flybyFocus;
            }
        }
        public Vector3 FlybyFocusPosition { get; private set; }
        public Vector3 Velocity { get; private set; }
        public float Speed { get; private set; }
        public Vector3 Acceleration { get; private set; }
        /// <summary>
        /// Falls back to this object's own transform when no view target is assigned.
        /// </summary>
        public Transform ViewTarget
        {
            get {
                if ( !hasViewTransform ) return transform;
                return viewTarget;
            }
        }
        public float G { get; private set; } = 1f;

        /// <summary>
        /// Registries shared by all instances, holding only enabled viewables in the order they
        /// were enabled. viewTypeToList is rebuilt in every Awake over the same lists, so
        /// registrations survive, and the static getters need one Awake to have run.
        /// </summary>
        static List<Viewable> Aircraft = new List<Viewable>();
        static List<Viewable> Munitions = new List<Viewable>();
        static List<Viewable> Vehicles = new List<Viewable>();
        static List<Viewable> Ships = new List<Viewable>();
        static List<Viewable> Structures = new List<Viewable>();
        static Dictionary<ViewType, List<Viewable>> viewTypeToList = null;

        private Vector3 position = Vector3.zero;
        private Vector3 flybyStartPosition = Vector3.zero;
        /// <summary>
        /// The position at which the last fake velocity was accepted. Together with fakeElapsed,
        /// the time since then, it lets slow movement be measured across several fixed steps.
        /// </summary>
        private Vector3 lastPosition = Vector3.zero;
        private float fakeElapsed = 0f;
        private Vector3 lastVelocity = Vector3.zero;

        private UniAircraft uniAircraft = null;
        private Munition munition = null;

        private bool hasRigidbody = false;
        private bool hasViewTransform = false;
        private bool hasFlybyFocus = false;

        private void Awake()
        {
            Transform = transform;

            Rigidbody = GetComponent<Rigidbody>();
            hasRigidbody = Rigidbody != null;
            hasViewTransform = viewTarget != null;

            Target = GetComponent<Target>();
            hasFlybyFocus = flybyFocus != null;

            if ( hasFlybyFocus )
            {
                // The configured local offset of the focus is the fully zoomed-out end of the
                // speed lerp in UpdatePositionAuto.
                flybyStartPosition = flybyFocus.localPosition;
            }

            position = transform.position;
            lastPosition = position;

            uniAircraft = GetComponent<UniAircraft>();
            munition = GetComponent<Munition>();

            viewTypeToList = new Dictionary<ViewType, List<Viewable>>()
            {
                { ViewType.Aircraft, Aircraft },
                { ViewType.Munition, Munitions },
                { ViewType.Vehicle, Vehicles },
                { ViewType.Ship, Ships },
                { ViewType.Structure, Structures },
            };
        }

        private void FixedUpdate()
        {
            if ( !AutoPopulateStats ) return;
            if ( hasRigidbody )
            {
                // physical
                Velocity = Rigidbody.velocity;
                // Finite difference over one fixed step: a velocity that goes from 10 to 11 along
                // an axis with a 0.02 s step gives 50.
                Acceleration = (Rigidbody.velocity - lastVelocity) / Time.fixedDeltaTime;
                lastVelocity = Velocity;
                Speed = Velocity.magnitude;
                // Runs after Speed is set, because UpdatePositionAuto uses Speed for the flyby
                // zoom.
                UpdatePositionAuto( transform.position );

                if ( uniAircraft != null )
                {
                    G = uniAircraft.FlightStats.PitchGSmooth;
                }
            }
            else
            {
                // fake
                Vector3 currentPos = transform.position;
                fakeElapsed += Time.fixedDeltaTime;
                // Displacement since lastPosition divided by all the time accumulated since then.
                // Moving 0.01 in each of two 0.02 s steps gives 0.02 / 0.04 = 0.5 units per
                // second.
                Vector3 fakeVel = (currentPos - lastPosition) / fakeElapsed;
                G = 1f;
                // At a speed of 0.1 or less (sqrMagnitude 0.01) nothing is stored and time keeps
                // accumulating, so Velocity, Speed and Acceleration keep their last accepted
                // values.
                if ( fakeVel.sqrMagnitude > 0.01f ) // it's minimum, don't have to waste time updating
                {
                    lastPosition = currentPos;
                    Acceleration = (fakeVel - Velocity) / fakeElapsed;
                    fakeElapsed = 0f;
                    Velocity = fakeVel;
                    Speed = fakeVel.magnitude;
                    // A sqrMagnitude of 0.1 is a speed of about 0.32. Between the two thresholds
                    // the velocity updates, but Position and the basis vectors do not.
                    if ( fakeVel.sqrMagnitude > 0.1 ) // only refresh positions if we're moving by significant margin
                        UpdatePositionAuto( currentPos ); 
                }
            }

        }

        private void OnEnable()
        {
            // viewType must be one of the mapped types, or this lookup throws. The origin-shift
            // subscription is paired with its removal in OnDisable.
            viewTypeToList[viewType].Add( this );
            FloatingOrigin.OnOriginShiftStart += OnOriginShift;
        }

        private void OnDisable()
        {
            viewTypeToList[viewType].Remove( this );
            FloatingOrigin.OnOriginShiftStart -= OnOriginShift;
        }

        private void OnOriginShift( Vector3 offset )
        {
            if ( hasRigidbody ) return; // it's ok, we moved with the floating origin
            if ( !AutoPopulateStats ) return;

            // Recaches positions after the shift so cameras don't read pre-shift coordinates, and
            // moves lastPosition with them so the shift is not taken for movement.
            lastPosition += offset;
            UpdatePositionAuto( transform.position );
        }

        public void SetFlybyFocus( Transform focusTransform )
        {
            // A null argument leaves the current focus, or the lack of one, unchanged.
            if ( focusTransform == null ) return;

            flybyFocus = focusTransform;
            flybyStartPosition = flybyFocus.localPosition;
            hasFlybyFocus = true;
        }

        /// <summary>
        /// For callers that know their own motion. It sets Position exactly as given, ignoring the
        /// view target, and does not move the flyby focus the way UpdatePositionAuto does.
        /// </summary>
        public void UpdateStats( Vector3 position, Vector3 velocity, Vector3 acceleration, float g )
        {
            Position = position;

            // stats
            Velocity = velocity;
            Speed = velocity.magnitude;
            Acceleration = acceleration;

            FlybyFocusPosition = hasFlybyFocus ? flybyFocus.position : position;

            // basis vectors
            Forward = transform.forward;
            Up = transform.up;

            G = g;
        }

        void UpdatePositionAuto( Vector3 ownPosition )
        {
            if ( hasFlybyFocus )
            {
                // perspective offset. zoom out as we're going faster,
                // but only on local render so we can keep focus
                float t = Mathf.InverseLerp( 30f, 60f, Speed );
                flybyFocus.localPosition = Vector3.Lerp( Vector3.zero, flybyStartPosition, t );
            }

            Position = position = hasViewTransform ? viewTarget.position : ownPosition;
            FlybyFocusPosition = hasFlybyFocus ? flybyFocus.position : position; // we make this parented to object, so it's already in local space and we don't want to move it around

            // basis vectors
            Forward = transform.forward;
            Up = transform.up;
        }

        /// <summary>
        /// Returns null for an empty list and the first entry when nothing, or an unlisted
        /// viewable, is current. Otherwise it returns the previous entry, wrapping around: with [A,
        /// B, C], A gives C and B gives A.
        /// </summary>
        public static Viewable GetPreviousAvailableOfType( ViewType type, Viewable currentlyViewed )
        {
            Viewable result = null;

            // Indexes the map directly, so unlike GetFirstAvailableOfType, an unmapped type throws
            // instead of returning null.
            List<Viewable> viewableList = viewTypeToList[type];
            if ( viewableList.Count > 0 )
            {
                result = viewableList[0];
                if ( currentlyViewed != null )
                {
                    for ( int i = viewableList.Count - 1; i >= 0; i-- )
                    {
                        if ( viewableList[i] == currentlyViewed )
                        {
                            if ( i == 0 ) // wrap around
                            {
                                result = viewableList[viewableList.Count - 1];
                            }
                            else
                            {
                                result = viewableList[i - 1];
                            }

                            break;
                        }
                    }
                }
            }

            return result;
        }

        public static bool IsAnyViewableAvailable( ViewType type )
        {
            return viewTypeToList[type].Count > 0;
        }

        public static Viewable GetFirstAvailableOfType( ViewType type )
        {
            Viewable result = null;

            if ( viewTypeToList.ContainsKey( type ) )
            {
                if ( viewTypeToList[type].Count > 0 )
                {
                    result = viewTypeToList[type][0];
                }
            }

            return result;
        }

        /// <summary>
        /// The forward counterpart of GetPreviousAvailableOfType: with [A, B, C], C gives (2 + 1) %
        /// 3 = 0, which is A.
        /// </summary>
        public static Viewable GetNextAvailableOfType( ViewType type, Viewable currentlyViewed )
        {
            Viewable result = null;

            List<Viewable> viewableList = viewTypeToList[type];
            if ( viewableList.Count > 0 )
            {
                result = viewableList[0];
                if ( currentlyViewed != null )
                {
                    for ( int i = 0; i < viewableList.Count; i++ )
                    {
                        if ( viewableList[i] == currentlyViewed )
                        {
                            result = viewableList[(i + 1) % viewableList.Count];
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Searches this object and its active descendants for transforms named exactly ViewTarget
        /// or FlybyFocus. When several share a name, the last one visited wins, and a field with no
        /// match keeps its value.
        /// </summary>
        public void AutoAssignReferences()
        {
            foreach ( Transform t in transform.GetComponentsInChildren<Transform>() )
            {
                if ( t.name == "ViewTarget" )
                {
                    viewTarget = t;
                    AutoAssign.Log( gameObject, viewTarget.name, "ViewTarget" );
                }

                if ( t.name == "FlybyFocus" )
                {
                    flybyFocus = t;
                    AutoAssign.Log( gameObject, flybyFocus.name, "FlybyFocus" );
                }
            }

            AutoAssign.SetDirty( this );
        }
    }
}
