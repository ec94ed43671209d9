/*
 * Drives an ejected pilot model. Eject detaches the model from the aircraft, turns on physics, and
 * moves EjectState through Powered, FreeFalling and OpenChute on timed delays. FixedUpdate applies
 * the forces and rotation for whichever state is current. SetState only switches the visible
 * meshes and shadows and is separate from EjectState. If the Damageable is destroyed, the chute
 * collapses and the pilot returns to free fall, and any collision destroys the whole object.
 */
using System;
using Cysharp.Threading.Tasks;
using Falcon.Damage;
using Falcon.Effects;
using Falcon.Effects.Visibility;
using Falcon.Utilities;
using Falcon.World;
using UnityEngine;

namespace Falcon.Vehicles {
public class PilotProxy : MonoBehaviour
{
	public enum SeatedState
	{
		Cockpit,
		Ejecting,
		ParachuteFolded,
		Parachute
	}

	public enum EjectionState
	{
		Waiting,
		Powered,
		FreeFalling,
		OpenChute
	}

	[Header("Meshes")]
	[SerializeField]
	private GameObject Parachute;

	[SerializeField]
	private GameObject ParachuteFolded;

	[SerializeField]
	private GameObject Cockpit;

	[SerializeField]
	private GameObject Floating;

	[SerializeField]
	private GameObject Seated;

	[SerializeField]
	private GameObject Strings;

	[Space]
	[SerializeField]
	private GameObject PilotShadowMesh;

	[SerializeField]
	private GameObject ParachuteShadowMesh;

	[Header("Ejection")]
	[SerializeField]
	private Damageable Damage;

	[SerializeField]
	private Collider Collider;

	[SerializeField]
	private Collider ChuteCollider;

	[SerializeField]
	private MissileMotorFX RocketMotor;

	[SerializeField]
	private SmartScaling SmartScaling;

	[SerializeField]
	private GameObject Shadow;

	private Rigidbody rigid;

	/// <summary>
	/// Starts as Waiting, the default value, and FixedUpdate does nothing in that state.
	/// </summary>
	public EjectionState EjectState { get; private set; }

	private void Awake()
	{
		rigid = GetComponent<Rigidbody>();
	}

	private void OnEnable()
	{
		// The handler is added on enable and removed on disable, so a disabled proxy ignores
		// destruction events.
		Damage.OnDestroyedAction += DestroyParachute;
	}

	private void OnDisable()
	{
		Damage.OnDestroyedAction -= DestroyParachute;
	}

	/// <summary>
	/// Collapses the chute by turning off its collider, showing the folded look and cutting drag to
	/// 0.1. The pending delays in Eject are not cancelled by this call.
	/// </summary>
	private void DestroyParachute(DestroyedEvent destroyedEvent)
	{
		ChuteCollider.enabled = false;
		SetState(SeatedState.ParachuteFolded);
		rigid.drag = 0.1f;
		EjectState = EjectionState.FreeFalling;
	}

	private void FixedUpdate()
	{
		if (EjectState == EjectionState.Powered)
		{
			// Thrust is 12 times gravity and is applied as an acceleration, so mass does not
			// affect it. With gravity of 9.81, this is about 117.7 m/s² along the seat's up axis.
			float thrustAcceleration = 12f * Mathf.Abs(Physics.gravity.y);
			rigid.AddRelativeForce(Vector3.up * thrustAcceleration, ForceMode.Acceleration);
			// The seat is eased toward level flight by flattening its forward direction onto the
			// horizontal plane, which removes pitch and roll over time.
			Vector3 levelForward = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
			Quaternion target = Quaternion.LookRotation(levelForward, Vector3.up);
			rigid.rotation = SmoothDamp.Rotate(rigid.rotation, target, 0.2f, Time.fixedDeltaTime);
		}
		if (EjectState == EjectionState.FreeFalling)
		{
			// The up axis is pulled toward the reverse of the velocity, so it points against the
			// direction of travel.
			transform.up = SmoothDamp.Move(transform.up, -rigid.velocity, 0.01f, Time.fixedDeltaTime);
		}
		if (EjectState == EjectionState.OpenChute)
		{
			// Drag climbs toward 1.6 at 0.5 per second, so going from the Eject value of 1 takes
			// 1.2 s.
			rigid.drag = Mathf.MoveTowards(rigid.drag, 1.6f, 0.5f * Time.fixedDeltaTime);
			transform.up = SmoothDamp.Move(transform.up, -rigid.velocity, 0.12f, Time.fixedDeltaTime);
			// The smoothed transform rotation is copied to the Rigidbody so the next physics step
			// does not overwrite it.
			rigid.rotation = transform.rotation;
			if (SingletonMonobehaviour<Falcon.World.Environment>.Instance != null)
			{
				// Under the open chute, the pilot drifts with the wind by moving the position
				// directly rather than by applying a force.
				rigid.position += SingletonMonobehaviour<Falcon.World.Environment>.Instance.WindVelocityMS * Time.fixedDeltaTime;
			}
		}
	}

	public void SetState(SeatedState state)
	{
		// Cockpit hides the whole Shadow object and leaves the two shadow meshes as they were. The
		// other states pick the pilot or the chute shadow mesh.
		switch (state)
		{
		case SeatedState.Cockpit:
			Cockpit.SetActive(true);
			Seated.SetActive(false);
			Floating.SetActive(false);
			Parachute.SetActive(false);
			ParachuteFolded.SetActive(false);
			Strings.SetActive(false);
			Shadow.SetActive(false);
			break;
		case SeatedState.Ejecting:
			Cockpit.SetActive(false);
			Seated.SetActive(true);
			Floating.SetActive(false);
			Parachute.SetActive(false);
			ParachuteFolded.SetActive(false);
			Strings.SetActive(false);
			Shadow.SetActive(true);
			PilotShadowMesh.SetActive(true);
			ParachuteShadowMesh.SetActive(false);
			break;
		case SeatedState.ParachuteFolded:
			Cockpit.SetActive(false);
			Seated.SetActive(false);
			Floating.SetActive(true);
			Parachute.SetActive(false);
			ParachuteFolded.SetActive(true);
			Strings.SetActive(false);
			Shadow.SetActive(true);
			PilotShadowMesh.SetActive(true);
			ParachuteShadowMesh.SetActive(false);
			break;
		case SeatedState.Parachute:
			Cockpit.SetActive(false);
			Seated.SetActive(false);
			Floating.SetActive(true);
			Parachute.SetActive(true);
			ParachuteFolded.SetActive(false);
			Strings.SetActive(true);
			Shadow.SetActive(true);
			PilotShadowMesh.SetActive(false);
			ParachuteShadowMesh.SetActive(true);
			break;
		}
	}

	public async UniTaskVoid Eject(Vector3 startVelocity)
	{
		// SetParent(null) keeps the world transform. Scale is then forced to one, which discards
		// any scale inherited from the aircraft.
		transform.SetParent(null);
		transform.localScale = Vector3.one;
		Collider.enabled = true;
		SmartScaling.enabled = true;
		rigid.isKinematic = false;
		rigid.mass = 100f;
		rigid.useGravity = true;
		rigid.angularDrag = 0f;
		rigid.drag = 1f;
		rigid.velocity = startVelocity;
		SetState(SeatedState.Ejecting);
		RocketMotor.Fire();
		EjectState = EjectionState.Powered;
		// The timeline runs 1 s powered, then 2 s free fall, then the folded chute, which opens
		// 1.5 s later, 4.5 s after ejection. The delays use scaled time, and destroying this
		// object cancels the remaining steps.
		await UniTask.Delay(TimeSpan.FromSeconds(1.0), ignoreTimeScale: false, PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());
		RocketMotor.Stop();
		EjectState = EjectionState.FreeFalling;
		await UniTask.Delay(TimeSpan.FromSeconds(2.0), ignoreTimeScale: false, PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());
		EjectState = EjectionState.OpenChute;
		SetState(SeatedState.ParachuteFolded);
		await UniTask.Delay(TimeSpan.FromSeconds(1.5), ignoreTimeScale: false, PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());
		SetState(SeatedState.Parachute);
		// The chute collider is enabled only once the chute is fully open.
		ChuteCollider.enabled = true;
	}

	private void OnCollisionEnter(Collision collision)
	{
		// Any collision, landing included, destroys the pilot object.
		UnityEngine.Object.Destroy(gameObject);
	}
}
}
