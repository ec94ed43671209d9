/*
 * Models one breakable wing section of a UniAircraft. Impacts forwarded by WingCollisionHandler
 * can break the wing or damage it, and sustained contact builds up damage that FixedUpdate applies
 * in batches. Breaking the wing detaches its mesh and collateral objects as debris and breaks any
 * child wing in the same call. It then raises the destroyed events, applies lost mass plus control
 * and wing-area damage to the aircraft, and destroys this object. AutoAssignReferences fills unset
 * references from this object and its children.
 */
using System;
using System.Collections.Generic;
using Falcon.Constants;
using Falcon.Damage;
using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace Falcon.Vehicles {
public class WingDamage : MonoBehaviour, IAutoReferenceAssignable
{
	[Tooltip("Geometry on the model that this component represents.")]
	public GameObject WingModel;

	[Tooltip("Child wings that also get destroyed when this is destroyed.")]
	public WingDamage ChildWing;

	[Tooltip("Used for applying damage over time when the wing is dragged across the ground.")]
	[SerializeField]
	private Damageable damage;

	[Tooltip("Used only for damage over time collision reporting. The hitbox for this wing.")]
	public Collider Hitbox;

	[Tooltip("If this object can be broken by colliding with something, this is the collider that is listened to for collision events.")]
	public Collider PhysicsCollider;

	[Tooltip("Mass (kg) that will be lost when this is destroyed.")]
	public float Mass = 500f;

	[Tooltip("Flight model related damage applied to the aircraft when this is destroyed.")]
	public List<UniPhysicsPartDamageProperties> PhysicsDamages = new List<UniPhysicsPartDamageProperties>();

	[Tooltip("Objects that get separated out, physicalized, and then destroyed when this part is destroyed.")]
	public List<GameObject> CollateralObjects = new List<GameObject>();

	[Tooltip("Necessary impulse (kN) to count as destroying this wing.")]
	public float BreakImpulse = 150f;

	private UniAircraft ownShip;

	private Rigidbody rigid;

	/// <summary>
	/// Holds damage from contact until the countdown expires, when it is rounded up and applied.
	/// </summary>
	private float damageCounter;

	private float applyDamageCountdown;

	private const float ApplyDamageDelay = 0.5f;

	private bool isColliding;

	public UnityEvent OnWingDestroyed;

	public event Action OnWingDestroyedAction;

	private void Start()
	{
		ownShip = GetComponentInParent<UniAircraft>();
		rigid = GetComponentInParent<Rigidbody>();
		// A random starting point in the half-second cycle staggers the damage ticks across wings.
		applyDamageCountdown = UnityEngine.Random.Range(0f, ApplyDamageDelay);
	}

	private void FixedUpdate()
	{
		// Below 5 m/s the method returns before isColliding is cleared, so the contact flag stays
		// set until speed rises.
		if (damage == null || ownShip.FlightStats.Speed < 5f)
		{
			return;
		}
		if (isColliding && ownShip.FlightStats.Speed >= 5f)
		{
			// Each second of contact adds a quarter of the speed. At 40 m/s for 0.5 s, this adds
			// 5.
			damageCounter += Time.fixedDeltaTime * ownShip.FlightStats.Speed * 0.25f;
		}
		applyDamageCountdown -= Time.fixedDeltaTime;
		if (applyDamageCountdown <= 0f)
		{
			if (damageCounter > 0f)
			{
				// The amount is rounded up, so 2.1 accumulated becomes 3 damage.
				int damageAmount = Mathf.CeilToInt(damageCounter);
				DamageSource damageSource = new DamageSource(damageAmount, int.MaxValue, 0, 0, null, Hitbox, transform.position, isHorizontalAttack: false, "World");
				damage.ApplyDamageFromImpact(damageSource);
				Debug.Log($"{ownShip.name}:{name}: DAMAGE OVER TIME FOR {damageCounter}");
				damageCounter = 0f;
			}
			applyDamageCountdown = ApplyDamageDelay;
		}
		// The flag is cleared each step, so HandleCollisionConstant must set it again for the next
		// step to count.
		isColliding = false;
	}

	private void OnDestroy()
	{
		OnWingDestroyed.RemoveAllListeners();
		this.OnWingDestroyedAction = null;
	}

	public void DestroyWingWithDamage()
	{
		damage.InstantlyDestroy();
	}

	public void DestroyWing()
	{
		// With no WingModel, nothing happens: no debris, no events, no aircraft damage and no
		// destruction.
		if (WingModel != null)
		{
			WingModel.transform.SetParent(null);
			WingModel.layer = LayerIDs.Debris.ID;
			Debris.SeparateAndPhysicalize(WingModel, rigid, Debris.Effect.Fire, 0.1f);
			foreach (GameObject collateralObject in CollateralObjects)
			{
				if (collateralObject != null)
				{
					Debris.SeparateAndPhysicalize(collateralObject, rigid, Debris.Effect.Smoke, UnityEngine.Random.Range(0.1f, 0.3f));
				}
			}
			if (ChildWing != null)
			{
				// The child wing breaks before this wing's events fire and before its aircraft
				// damage is applied.
				ChildWing.DestroyWing();
			}
			transform.SetParent(null);
			OnWingDestroyed.Invoke();
			this.OnWingDestroyedAction?.Invoke();
			ownShip.ApplyLostMassDamage(Mass);
			foreach (UniPhysicsPartDamageProperties physicsDamage in PhysicsDamages)
			{
				ownShip.ApplyControlDamage(physicsDamage.Control, physicsDamage.ControlDamage);
				ownShip.ApplyWingDamage(physicsDamage.Wing, physicsDamage.WingAreaDamage);
			}
			UnityEngine.Object.Destroy(gameObject);
		}
	}

	public bool HandleCollisionImpact(Collision collision)
	{
		// An invincible Damageable, or a difficulty multiplier of zero or less, makes the wing
		// ignore impacts entirely.
		if (damage.IsInvincible || damage.DifficultyMultiplier <= 0f)
		{
			return false;
		}
		bool isBroken = false;
		float magnitude = collision.impulse.magnitude;
		// The physics impulse is compared against BreakImpulse after BreakImpulse is converted
		// from kilo units to base units.
		if (magnitude > BreakImpulse * Units.KiloNewtonsToNewtons)
		{
			DestroyWing();
			rigid.AddForceAtPosition(-collision.impulse * 10f, collision.GetContact(0).point);
			isBroken = true;
		}
		// Impacts above a tenth of the break threshold deal damage, including an impact that just
		// broke the wing. Damage is half the impulse in kilo units, so an impulse of 40 in kilo
		// units gives 20.
		if (magnitude > BreakImpulse * Units.KiloNewtonsToNewtons * 0.1f)
		{
			int damageAmount = Mathf.CeilToInt(magnitude * 0.5f * Units.NewtonsToKiloNewtons);
			DamageSource damageSource = new DamageSource(damageAmount, int.MaxValue, 0, 0, null, Hitbox, collision.contacts[0].point, isHorizontalAttack: false, "World");
			damage.ApplyDamageFromImpact(damageSource);
		}
		// The return value tells WingCollisionHandler whether to stop routing this collider.
		return isBroken;
	}

	public void HandleCollisionConstant()
	{
		isColliding = true;
	}

	public void AutoAssignReferences()
	{
		if (damage == null)
		{
			damage = GetComponent<Damageable>();
			AutoAssign.Log(gameObject, name, "Damage");
		}
		if (Hitbox == null)
		{
			Hitbox = GetComponent<Collider>();
			AutoAssign.Log(gameObject, name, "Hitbox");
		}
		if (PhysicsCollider == null)
		{
			foreach (Collider collider in GetComponentsInChildren<Collider>())
			{
				// Only a collider on the Physics layer qualifies, and the first one found is used.
				if (collider.gameObject.layer == LayerIDs.Physics.ID)
				{
					PhysicsCollider = collider;
					AutoAssign.Log(gameObject, collider.name, "PhysicsCollider");
					break;
				}
			}
		}
		AutoAssign.SetDirty(this);
	}
}
}
