/*
 * Pools projectiles and particle effects for weapons and drives the pooled bullets each frame.
 * Bullet2Manager registers itself as the static Instance in Awake, and it does nothing until
 * InitializeBullets has built three BulletPools and the named effect buffers. It then advances
 * bullets in FixedUpdate and their tracers in LateUpdate, and FireBullet sends each shot to a pool
 * by bullet type. Pool sizes and effect prefabs come from Constants, so LoadBulletConstants must
 * run before InitializeBullets to change them. BulletLoader fills a static, name-keyed table of
 * BulletData from JSON files, and Barrel2 handles muzzle flash, recoil and fire sound for one
 * barrel.
 */
using FMODUnity;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Falcon.Weapons
{
	public class BulletPoolsData
	{
		/// <summary>
		/// These defaults apply when no constants file is read, and they are only starting sizes
		/// because RingBufferSafe grows a pool whose bullets are all active.
		/// </summary>
		public int Machinegun = 3000;
		public int TankCannon = 100;
		public int AntiAir = 2000;
	}

	public class EffectPoolsData
	{
		/// <summary>
		/// Name is the key SpawnEffect looks up, Path is passed to Resources.Load, and Count is how
		/// many copies are created and cycled.
		/// </summary>
		public string Name = "";
		public string Path = "";
		public int Count = 100;
	}

	public class BulletConstantsData
	{
		public BulletPoolsData BulletPools = new BulletPoolsData();
		public List<EffectPoolsData> EffectPools = new List<EffectPoolsData>();
	}

	public class Bullet2Manager : MonoBehaviour
	{
		[SerializeField] Bullet2 Prefab;
		public bool DebugForceLoadOnStart = false;

		/// <summary>
		/// Set in Awake, so when several managers exist the last one to wake wins.
		/// </summary>
		public static Bullet2Manager Instance = null;
		private BulletPool MachineGunBullets;
		private BulletPool TankShells;
		private BulletPool AntiAir;
		private BulletConstantsData Constants = new BulletConstantsData();
		private Dictionary<string, RingBuffer<ParticleSystem>> SpawnedEffects;
		private bool IsInitialized = false;

		private void Awake()
		{
			Instance = this;
		}

		private void Start()
		{
			// The order matters because InitializeBullets reads Constants for the pool sizes and
			// effect list.
			if (DebugForceLoadOnStart)
			{
				BulletLoader.LoadAllBullets();
				LoadBulletConstants();
				InitializeBullets();
			}
		}

		private void FixedUpdate()
		{
			// The pools are null before InitializeBullets, so this guard avoids dereferencing
			// them.
			if (IsInitialized == false)
			{
				return;
			}

			MachineGunBullets.UpdateBullets(Time.fixedDeltaTime);
			TankShells.UpdateBullets(Time.fixedDeltaTime);
			AntiAir.UpdateBullets(Time.fixedDeltaTime);
		}

		private void LateUpdate()
		{
			if (IsInitialized == false)
			{
				return;
			}

			MachineGunBullets.UpdateTracers();
			TankShells.UpdateTracers();
			AntiAir.UpdateTracers();
		}

		public void InitializeBullets()
		{
			// Repeat calls are ignored, and DeleteBullets clears the flag so the pools can be
			// rebuilt.
			if (IsInitialized)
			{
				return;
			}

			MachineGunBullets = new BulletPool(Prefab, Constants.BulletPools.Machinegun);
			TankShells = new BulletPool(Prefab, Constants.BulletPools.TankCannon);
			AntiAir = new BulletPool(Prefab, Constants.BulletPools.AntiAir);

			if (SpawnedEffects != null)
			{
				foreach (RingBuffer<ParticleSystem> queue in SpawnedEffects.Values)
				{
					queue.Clear();
				}
				SpawnedEffects.Clear();
			}

			SpawnedEffects = new Dictionary<string, RingBuffer<ParticleSystem>>();
			foreach (EffectPoolsData effect in Constants.EffectPools)
			{
				// Count copies are instantiated up front, and a duplicate Name makes Add throw
				// ArgumentException.
				RingBuffer<ParticleSystem> buffer = new RingBuffer<ParticleSystem>(Resources.Load<ParticleSystem>(effect.Path), effect.Count);
				SpawnedEffects.Add(effect.Name, buffer);
			}

			IsInitialized = true;
		}

		/// <summary>
		/// Call this only after InitializeBullets, because the pool fields are null until then.
		/// </summary>
		public void DeleteBullets()
		{
			MachineGunBullets.DeleteBullets();
			TankShells.DeleteBullets();
			AntiAir.DeleteBullets();

			foreach (KeyValuePair<string, RingBuffer<ParticleSystem>> pair in SpawnedEffects)
			{
				pair.Value.Clear();
			}
			SpawnedEffects.Clear();

			IsInitialized = false;
		}

		public void FireBullet(Targeting.Target firedFrom, BulletData data, string gunName, Vector3 position, Vector3 velocity)
		{
			if (IsInitialized == false)
			{
				return;
			}

			// Types with no matching case are dropped without firing.
			switch (data.Type)
			{
				case BulletType.Machinegun:
					MachineGunBullets.FireBullet(firedFrom, data, gunName, position, velocity);
					break;
				case BulletType.TankShell:
					TankShells.FireBullet(firedFrom, data, gunName, position, velocity);
					break;
				case BulletType.AntiAir:
					AntiAir.FireBullet(firedFrom, data, gunName, position, velocity);
					break;
				default:
					break;
			}
		}

		public void LoadBulletConstants()
		{
			// When the file is missing, Constants keeps its current value, which on a first load
			// is the built-in defaults with no effect pools.
			if (File.Exists(Falcon.Constants.Directories.BulletConstantsPath))
			{
				string json = File.ReadAllText(Falcon.Constants.Directories.BulletConstantsPath);
				Constants = JsonConvert.DeserializeObject<BulletConstantsData>(json);
			}
			else
			{
				Debug.LogError("BulletManager2: Could not load bullet constants. Falling back on defaults!");
			}
		}

		public void SpawnEffect(string effectName, Vector3 position, Quaternion rotation)
		{
			if (IsInitialized == false)
			{
				return;
			}

			// An unknown effectName throws KeyNotFoundException. The buffer hands back the oldest
			// instance even if it is still playing, and switching it off then on resets it before
			// Play.
			ParticleSystem particle = SpawnedEffects[effectName].GetNextAvailable();
			particle.transform.SetPositionAndRotation(position, rotation);
			particle.gameObject.SetActive(false);
			particle.gameObject.SetActive(true);
			particle.Play();
		}
	}

	public class BulletPool
	{
		/// <summary>
		/// This buffer type skips bullets that are still active and grows when none are free.
		/// </summary>
		private RingBufferSafe<Bullet2> SpawnedBullets;

		public BulletPool(Bullet2 prefab, int count)
		{
			SpawnedBullets = new RingBufferSafe<Bullet2>(prefab, count);

			// Every new bullet starts inactive, so the first GetNextAvailable finds a free slot
			// without growing.
			foreach (Bullet2 bullet in SpawnedBullets.Data)
			{
				bullet.SetInactive();
			}
		}

		public void UpdateBullets(float deltaTime)
		{
			foreach (Bullet2 bullet in SpawnedBullets.Data)
			{
				bullet.UpdateBullet(deltaTime);
			}
		}

		public void UpdateTracers()
		{
			foreach (Bullet2 bullet in SpawnedBullets.Data)
			{
				bullet.UpdateTracerPositions();
			}
		}

		public void FireBullet(Targeting.Target firedFrom, BulletData data, string gunName, Vector3 position, Vector3 velocity)
		{
			Bullet2 bullet = SpawnedBullets.GetNextAvailable();
			bullet.FireBullet(firedFrom, gunName, data, position, velocity);
		}

		/// <summary>
		/// The buffer is nulled here, so this pool cannot be used again; InitializeBullets creates
		/// new ones.
		/// </summary>
		public void DeleteBullets()
		{
			SpawnedBullets.Clear();
			SpawnedBullets = null;
		}
	}

	/// <summary>
	/// Fixed-size pool that hands out instances in strict rotation whether or not they are in use;
	/// with size 3 the calls return slots 0, 1, 2, 0.
	/// </summary>
	public class RingBuffer<T> where T : UnityEngine.Object
	{
		public T[] Data;
		public int Index;

		public RingBuffer(T prefab, int size)
		{
			Data = new T[size];
			Index = 0;

			for (int i = 0; i < size; i++)
			{
				Data[i] = Object.Instantiate(prefab);
			}
		}

		public T GetNextAvailable()
		{
			int id = Index;
			// With a size of zero, this modulo throws DivideByZeroException.
			Index = (Index + 1) % Data.Length;
			return Data[id];
		}

		public void Clear()
		{
			foreach (T data in Data)
			{
				// Destroying a component's GameObject removes the whole instance, not just the
				// component.
				Object.Destroy(data is Component component ? component.gameObject : data);
			}
			for (int i = 0; i < Data.Length; i++)
			{
				Data[i] = null;
			}
			Data = null;
		}
	}

	public class RingBufferSafe<T> where T : UnityEngine.Object, IBufferable
	{
		public T[] Data;
		public int Index;
		public T Prefab;

		public RingBufferSafe(T prefab, int size)
		{
			Data = new T[size];
			Index = 0;
			Prefab = prefab;

			for (int i = 0; i < size; i++)
			{
				Data[i] = Object.Instantiate(Prefab);
			}
		}

		public T GetNextAvailable()
		{
			for (int i = 0; i < Data.Length; i++)
			{
				// The search starts at Index and wraps around; with Length 4 and Index 2 it checks
				// slots 2, 3, 0, 1.
				int id = (i + Index) % Data.Length;

				if (Data[id].GetIsActive() == false)
				{
					// The next search starts after the slot handed out.
					Index = (id + 1) % Data.Length;
					return Data[id];
				}
			}

			// All slots are active, so the array grows and the search runs again from the first
			// new slot.
			ExpandInSize();
			return GetNextAvailable();
		}

		public void ExpandInSize()
		{
			// The new size is 1.5 times the old one, rounded down, but always at least one larger:
			// 4 becomes 6, 1 becomes 2, and 0 becomes 1.
			T[] data = new T[Mathf.Max(Data.Length + 1, Mathf.FloorToInt(Data.Length * 1.5f))];

			for (int i = 0; i < Data.Length; i++)
			{
				data[i] = Data[i];
			}
			for (int i = Data.Length; i < data.Length; i++)
			{
				data[i] = Object.Instantiate(Prefab);
			}

			Debug.Log($"New RingBuffer size: {data.Length} from {Data.Length}");

			// The old length is the index of the first new slot.
			Index = Data.Length;
			Data = data;
		}

		public void Clear()
		{
			foreach (T data in Data)
			{
				Object.Destroy(data is Component component ? component.gameObject : data);
			}
			for (int i = 0; i < Data.Length; i++)
			{
				Data[i] = null;
			}
			Prefab = default;
			Data = null;
		}
	}

	public static class BulletLoader
	{
		public static bool IsDataLoaded { get; private set; } = false;
		public static Dictionary<string, BulletData> BulletData = new Dictionary<string, BulletData>();

		public static BulletData GetBulletData(string name)
		{
			if (BulletData.ContainsKey(name))
			{
				return BulletData[name];
			}

			Debug.LogError($"BulletLoader: Could not find data entry \"{name}\"!");
			return null;
		}

		/// <summary>
		/// Loads only the first time; LoadAllBullets reloads every time.
		/// </summary>
		public static void LoadAllBulletsSafe()
		{
			if (IsDataLoaded == false)
			{
				LoadAllBullets();
			}
		}

		public static void LoadAllBullets()
		{
			// A reload starts from an empty table, and a Name repeated within or across files
			// makes Add throw ArgumentException.
			BulletData.Clear();

			string[] files = Directory.GetFiles(Falcon.Constants.Directories.BulletsPath);
			foreach (string file in files)
			{
				if (File.Exists(file) == false)
				{
					continue;
				}

				string extension = Path.GetExtension(file);

				// The comparison is case-sensitive, so a file ending in ".JSON" is skipped.
				if (extension != ".json")
				{
					continue;
				}

				string content = File.ReadAllText(file);
				List<BulletData> bullets = JsonConvert.DeserializeObject<List<BulletData>>(content);

				foreach (BulletData data in bullets)
				{
					BulletData.Add(data.Name, data);
				}
			}

			IsDataLoaded = true;
		}
	}

	public class Barrel2
	{
		public Transform Barrel;
		public Transform FirePoint;
		public bool HasAnimatedRecoil;
		public float RecoilDistance = .25f;
		public float RecoilRecovery = 1f;

		private ParticleSystem MuzzleFlash;
		private Vector3 BarrelStartLocalPos = Vector3.zero;
		private float RecoilOffset;
		private StudioEventEmitter Sound;
		private bool IsLoopingFireAudio;

		public Barrel2(Transform barrel, Transform firePoint, ParticleSystem muzzleFlashPrefab, float recoilDistance, float recoilRecovery, StudioEventEmitter audioEmitter, bool isLoopingFireAudio)
		{
			Barrel = barrel;
			FirePoint = firePoint;
			// Recoil is animated only for a positive distance.
			HasAnimatedRecoil = (recoilDistance > 0f);
			RecoilDistance = recoilDistance;
			RecoilRecovery = recoilRecovery;

			if (muzzleFlashPrefab != null)
			{
				MuzzleFlash = Object.Instantiate(muzzleFlashPrefab, FirePoint);
			}

			IsLoopingFireAudio = isLoopingFireAudio;
			Sound = audioEmitter;

			// The rest position is captured once, and recoil is applied as an offset from it.
			BarrelStartLocalPos = barrel.localPosition;
		}

		public void Update(float deltaTime)
		{
			if (HasAnimatedRecoil == false)
			{
				return;
			}

			// With RecoilDistance 0.25, RecoilRecovery 1 and a deltaTime of 0.02, the offset falls
			// from 0.25 to 0.23 and returns to 0 after 0.25 seconds.
			RecoilOffset = Mathf.MoveTowards(RecoilOffset, 0f, RecoilRecovery * deltaTime);
			// Subtracting a negative z adds RecoilOffset along the barrel's local z.
			Barrel.localPosition = BarrelStartLocalPos - new Vector3(0f, 0f, -RecoilOffset);
		}

		public void FireBarrel()
		{
			if (MuzzleFlash != null)
			{
				MuzzleFlash.Play();
			}
			RecoilOffset = RecoilDistance;

			// Looping audio is started and stopped by StartLoopingFireSound and
			// StopLoopingFireSound, so only non-looping sounds play once per shot.
			if (IsLoopingFireAudio == false)
			{
				Sound.Play();
			}
		}

		public void StartLoopingFireSound()
		{
			if (IsLoopingFireAudio == false)
			{
				return;
			}

			Sound.Play();
		}

		public void StopLoopingFireSound()
		{
			if (IsLoopingFireAudio == false)
			{
				return;
			}

			Sound.Stop();
		}

		/// <summary>
		/// Destroys the muzzle flash instance and the audio emitter component, and drops the
		/// transform references.
		/// </summary>
		public void CleanUp()
		{
			if (MuzzleFlash != null)
			{
				Object.Destroy(MuzzleFlash.gameObject);
			}
			MuzzleFlash = null;

			Barrel = null;
			FirePoint = null;

			if (Sound != null)
			{
				Sound.Stop();
				Object.Destroy(Sound);
				Sound = null;
			}
		}
	}
}
