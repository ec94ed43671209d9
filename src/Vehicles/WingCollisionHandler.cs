/*
 * Routes collisions to the WingDamage that owns the touched collider, using a map that Initialize
 * builds from every child WingDamage with a PhysicsCollider. A first contact goes to
 * HandleCollisionImpact, and a wing that reports breaking is removed from the map. An ongoing
 * contact only flags the wing as touching.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Vehicles {
/// <summary>
/// Attaches to a collider MonoBehaviour that holds every wing damage script, to pass
/// collision events on to the correct wing damage scripts.
/// </summary>
public class WingCollisionHandler : MonoBehaviour
{
	public bool InitializeOnStart = true;

	/// <summary>
	/// This list is reused for every collision so that GetContacts fills an existing list.
	/// </summary>
	private List<ContactPoint> contacts = new List<ContactPoint>(16);

	private Dictionary<Collider, WingDamage> colliderToWing;

	private void Awake()
	{
		// When InitializeOnStart is false, Initialize must be called before the first collision,
		// or the null map throws.
		if (InitializeOnStart)
		{
			Initialize();
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		int contactCount = collision.GetContacts(contacts);
		for (int i = 0; i < contactCount; i++)
		{
			HandleCollision(contacts[i].thisCollider, collision);
		}
	}

	private void OnCollisionStay(Collision collision)
	{
		int contactCount = collision.GetContacts(contacts);
		for (int i = 0; i < contactCount; i++)
		{
			if (colliderToWing.ContainsKey(contacts[i].thisCollider))
			{
				colliderToWing[contacts[i].thisCollider].HandleCollisionConstant();
			}
		}
	}

	public void Initialize()
	{
		WingDamage[] wings = GetComponentsInChildren<WingDamage>();
		colliderToWing = new Dictionary<Collider, WingDamage>(wings.Length);
		foreach (WingDamage wingDamage in wings)
		{
			if (wingDamage.PhysicsCollider != null)
			{
				// Dictionary.Add throws if two wings share one PhysicsCollider.
				colliderToWing.Add(wingDamage.PhysicsCollider, wingDamage);
			}
		}
	}

	private void HandleCollision(Collider collider, Collision collision)
	{
		if (!colliderToWing.ContainsKey(collider) || !colliderToWing[collider].HandleCollisionImpact(collision))
		{
			return;
		}
		colliderToWing.Remove(collider);
	}
}
}
