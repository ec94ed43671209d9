/*
 * Spawns particle effects, each one once, as the linked Damageable's hit points fall to set
 * thresholds, and resets them on revive. OnEnable subscribes HandleReceivedDamage to damage events
 * and ResetAllEffects to revive events. Each damage event checks every effect not yet triggered.
 * Once hit points are at or below the effect's threshold, the effect is marked triggered, its
 * spawn chance is rolled and its prefab is instantiated. SpawnedEffects records only the effects
 * attached to a parent, and reset and cleanup act only on those.
 */
using System;
using System.Collections.Generic;
using Falcon.Damage;
using UnityEngine;
using UnityEngine.Serialization;

namespace Falcon.Effects
{
	public class DamageEffectsByHP : MonoBehaviour
	{
		[Serializable]
		public class DamageEffect
		{
			public ParticleSystem ParticlePrefab;
			public Transform SpawnLocation;
			
			[Tooltip("Chance that this gets triggered at all. A value of 0 means it will never spawn.")]
			[Range(0, 1f)]
			public float SpawnChance = 1f;
			
			[Tooltip("When spawned, it will be positioned at the point that the parent object last took damage.")]
			public bool SpawnEffectAtImpact = true;
			
			[Tooltip("When spawned, it will attach itself to the parent object as opposed to staying in world space.")]
			public bool AttachToParent;
			
			[Tooltip("Sets whether the spawning of this effect is handled through an absolute HP or a percentage of HP.")]
			public bool TriggerWithPercent = true;
			
			[Tooltip("HP at which this effect will spawn. E.g. at 100, this effect will attempt to spawn when the parent is at 100 HP.")]
			public int TriggerHp = 50;
			
			[Tooltip("Normalized HP at which this effect will spawn. E.g. at 0.1, this effect will attempt to spawn when the parent is at 10% damage.")]
			[Range(0, 1f)]
			public float TriggerPercent = 0.5f;
			[HideInInspector]
			public bool WasTriggered;
		}
		
		[FormerlySerializedAs("effects")] public List<DamageEffect> Effects = new List<DamageEffect>();
		
		[SerializeField] private Damageable ownDamage;

		/// <summary>
		/// Holds only effects attached to a parent; effects left in world space are not tracked.
		/// </summary>
		private List<ParticleSystem> SpawnedEffects = new List<ParticleSystem>();
		
		private void OnEnable()
		{
			ownDamage.OnDamaged.AddListener(HandleReceivedDamage);
			ownDamage.OnRevived.AddListener(ResetAllEffects);
		}

		private void OnDisable()
		{
			ownDamage.OnDamaged.RemoveListener(HandleReceivedDamage);
			ownDamage.OnRevived.RemoveListener(ResetAllEffects);
		}

		public void HandleReceivedDamage(DamageSource damageSource)
		{
			foreach (DamageEffect effect in Effects)
			{
				if (effect.WasTriggered)
				{
					continue;
				}
				
				// Example: MaxHitpoints 200 with TriggerPercent 0.5 gives 100; with 0.33 it gives
				// floor(66.0) = 66.
				int triggerHp = effect.TriggerWithPercent ? Mathf.FloorToInt(ownDamage.MaxHitpoints * effect.TriggerPercent) : effect.TriggerHp;
				Transform spawnTransform = effect.SpawnLocation != null ? effect.SpawnLocation : transform;
				
				// One large hit can cross several thresholds, and then all of those effects fire
				// in the same call.
				if (triggerHp >= ownDamage.HitPoints)
				{
					effect.WasTriggered = true;

					// Random.Range for floats includes both ends; with SpawnChance 1 every roll
					// passes.
					if (UnityEngine.Random.Range(0f, 1f) <= effect.SpawnChance)
					{
						Vector3 position;
						if (effect.SpawnEffectAtImpact)
						{
							// Uses the position of the hit collider's transform, not the exact
							// contact point; with no collider it falls back to this object.
							position = effect.SpawnEffectAtImpact && damageSource.HitCollider != null ? damageSource.HitCollider.transform.position : transform.position;
						}
						else
						{
							position = spawnTransform.position;
						}
						
						// The rotation always comes from this object, even when a separate
						// SpawnLocation supplies the position.
						ParticleSystem spawnedParticleSystem = Instantiate(effect.ParticlePrefab, position, transform.rotation);
						spawnedParticleSystem.Play();
						if (effect.AttachToParent)
						{
							// Passing true keeps the world position that was already chosen when
							// the effect is parented.
							spawnedParticleSystem.transform.SetParent(spawnTransform, true);
							SpawnedEffects.Add(spawnedParticleSystem);
						}
					}
				}
			}
		}

		public void ResetAllEffects()
		{
			// Destroys the tracked, attached effects and clears every flag, so each threshold can
			// fire again after a revive.
			foreach (ParticleSystem spawned in SpawnedEffects)
			{
				spawned.Stop();
				Destroy(spawned.gameObject);
			}
			SpawnedEffects.Clear();
			
			foreach (DamageEffect effect in Effects)
			{
				effect.WasTriggered = false;
			}
		}

		/// <summary>
		/// Stops the tracked effects and detaches them into the world. The list is kept, so a later
		/// ResetAllEffects still reaches them.
		/// </summary>
		public void CleanUpEffects()
		{
			foreach (ParticleSystem spawned in SpawnedEffects)
			{
				spawned.Stop();
				spawned.transform.SetParent(null);
			}
		}
	}
}
