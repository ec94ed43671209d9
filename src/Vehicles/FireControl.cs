/*
 * Turns a StoresManagement loadout into weapon groups the pilot cycles through and fires, and
 * feeds guidance targets to launched munitions every frame. ResetWeapons runs at Start and
 * whenever the loadout is loaded, rebuilding one group per loaded weapon name from launchers
 * sorted by fire order. ReleaseWeapon takes the front launcher of the selected group, fires one
 * munition, and requeues the launcher at the back only while it still has rounds, so a group
 * rotates across its stations. Launched command, semi-active radar and laser munitions stay in
 * SupportedWeapons until destroyed, and Update retargets them from the radar lock.
 */
using Falcon.Game2.UI;
using Falcon.Stores;
using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.Utilities;
using Falcon.Weapons;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Vehicles
{
	/// <summary>
	/// Launchers sharing one weapon name, queued in firing order; Name and Signature come from the
	/// most recently added launcher.
	/// </summary>
	public class WeaponGroup
	{
		public Queue<Launcher> Launchers = new Queue<Launcher>();

		public string Name { get; private set; } = "";
		public GuidanceType Signature { get; private set; }

		public void AddLauncher(Launcher launcher)
		{
			Name = launcher.LoadedWeaponName;
			// Read from the launcher's next munition at the moment it is added.
			Signature = launcher.PeekNextWeapon().SeekerSignature;
			Launchers.Enqueue(launcher);
		}
	}

	public class FireControl : MonoBehaviour
	{
		public bool IsNavMode = false;

		/// <summary>
		/// Munitions in flight that take guidance from this aircraft; each entry is removed by its
		/// own OnDestroyed handler.
		/// </summary>
		public List<Munition> SupportedWeapons { get; private set; } = new List<Munition>();
		public Munition LastLaunchedMunition { get; private set; }

		public Gun Gun;
		[SerializeField] private StoresManagement StoresManagement = null;

		private bool areWeaponsLoaded = false;
		private List<WeaponGroup> weaponGroups = new List<WeaponGroup>();
		/// <summary>
		/// Index into weaponGroups, reset to 0 by every ResetWeapons.
		/// </summary>
		private int selectedGroupIndex = 0;

		#region Public Accessors

		public bool HasGun => Gun != null;

		public bool HasWeapons => weaponGroups.Count > 0;
		#endregion

		public UniAircraft OwnShip { get; private set; }

		public Radar OwnRadar => OwnShip.Radar;

		void Awake()
		{
			StoresManagement.OnLoadoutLoaded += ResetWeapons;
		}

		private void Start()
		{
			if (!areWeaponsLoaded)
				ResetWeapons();
		}

		void OnDestroy()
		{
			StoresManagement.OnLoadoutLoaded -= ResetWeapons;
		}

		// Update is called once per frame
		void Update()
		{
			if (IsNavMode) return;

			// On the ground the gun is held off and munition guidance is skipped for that frame.
			if (OwnShip.LandingGear.IsWeightOnWheels && Gun != null)
			{
				Gun.IsFiring = false;
				return;
			}

			if (Gun != null)
				Gun.IsFiring = OwnShip.WeaponControls.IsFiring;

			// Set the lock signature for semi-active missiles missiles.
			foreach (Munition weapon in SupportedWeapons)
			{
				// Command munitions get the radar lock unconditionally, including null;
				// semi-active radar ones only while IsDetectable reports the lock from the radar's
				// position and facing; laser ones only with a lock in terrain line of sight within
				// radar range. Others are untouched.
				switch (weapon.SeekerSignature)
				{
					case GuidanceType.Command:
						weapon.SetTarget(OwnRadar.LockedTarget);
						break;

					case GuidanceType.SemiActiveRadar:
						bool isLocked = OwnRadar.IsDetectable(OwnRadar.LockedTarget, OwnRadar.Transform.position, OwnRadar.Transform.forward, true);
						weapon.SetTarget(isLocked ? OwnRadar.LockedTarget : null);
						break;

					case GuidanceType.Laser:
						bool isIlluminated = OwnRadar.LockedTarget != null && TerrainTools.HasLineOfSight(OwnRadar.Transform.position, OwnRadar.LockedTarget.Position, OwnRadar.Data.MaxRange);
						weapon.SetTarget(isIlluminated ? OwnRadar.LockedTarget : null);
						break;
				}
			}
		}

		public string GetSelectedWeaponName()
		{
			if (IsNavMode || weaponGroups.Count == 0)
				return "";

			return weaponGroups[selectedGroupIndex].Name;
		}

		public int GetSelectedWeaponCount()
		{
			if (IsNavMode || weaponGroups.Count == 0)
				return 0;

			int ammoCount = 0;

			// Sums every launcher in the group, e.g. two pods holding 3 and 4 rockets report 7.
			foreach (Launcher launcher in weaponGroups[selectedGroupIndex].Launchers)
				ammoCount += launcher.LoadedWeaponCount;

			return ammoCount;
		}

		public void SelectNextWeapon()
		{
			// Leaving nav mode keeps the current selection, so the first press after nav mode
			// reselects the last group instead of advancing.
			bool wasNavMode = IsNavMode;

			IsNavMode = false;

			if (weaponGroups.Count == 0)
			{
				return;
			}

			// With no rounds anywhere the selection stays put, though nav mode has already been
			// cleared.
			if (!DoAnyWeaponsStillHaveAmmo())
				return;

			if (!wasNavMode)
			{
				// Wraps around: with 3 groups, index 2 becomes 0.
				selectedGroupIndex = ++selectedGroupIndex % weaponGroups.Count;
			}

			if (weaponGroups.Count > 0)
			{
				Debug.Log("Selected " + weaponGroups[selectedGroupIndex].Name);
				FlightMessages2.AddMessage("Selected " + weaponGroups[selectedGroupIndex].Name, FlightMessageType.Flight, 5f);
			}
		}

		public void SelectPreviousWeapon()
		{
			IsNavMode = false;

			if (weaponGroups.Count == 0)
			{
				return;
			}

			if (!DoAnyWeaponsStillHaveAmmo())
				return;


			// Steps even when leaving nav mode; with 3 groups, index 0 wraps to 2.
			selectedGroupIndex -= 1;

			if (selectedGroupIndex < 0)
			{
				selectedGroupIndex = weaponGroups.Count - 1;
			}

			if (weaponGroups.Count > 0)
			{
				Debug.Log("Selected " + weaponGroups[selectedGroupIndex].Name);
				FlightMessages2.AddMessage("Selected " + weaponGroups[selectedGroupIndex].Name, FlightMessageType.Flight, 5f);
			}
		}

		public bool DoAnyWeaponsStillHaveAmmo()
		{
			foreach (WeaponGroup weaponGroup in weaponGroups)
			{
				// Only the front launcher is tested, since ReleaseWeapon drops launchers that run
				// empty.
				if (weaponGroup.Launchers.Count > 0 && weaponGroup.Launchers.Peek().LoadedWeaponCount > 0)
					return true;
			}

			return false;
		}

		public Launcher GetSelectedLauncher()
		{
			if (IsNavMode || weaponGroups.Count == 0)
			{
				return null;
			}

			if (weaponGroups[selectedGroupIndex].Launchers.Count == 0)
				return null;

			return weaponGroups[selectedGroupIndex].Launchers.Peek();
		}

		public GuidanceType GetSelectedSignatureType()
		{
			if (IsNavMode || weaponGroups.Count <= 0)
			{
				return GuidanceType.None;
			}

			return weaponGroups[selectedGroupIndex].Signature;
		}

		public Munition GetActiveWeapon()
		{
			Launcher launcher = GetSelectedLauncher();
			if (launcher == null || launcher.LoadedWeaponCount <= 0)
				return null;

			return launcher.PeekNextWeapon();
		}

		public void ReleaseWeapon()
		{
			if (IsNavMode)
				return;

			if (weaponGroups.Count == 0)
				return;

			if (weaponGroups[selectedGroupIndex].Launchers.Count == 0)
				return;

			if (OwnShip.LandingGear.IsWeightOnWheels)
				return;

			// Dequeued before firing and requeued below only if rounds remain, so launchers A and
			// B alternate A, B, A, B until one empties and leaves the group.
			Launcher launcher = weaponGroups[selectedGroupIndex].Launchers.Dequeue();
			Munition weapon = launcher.ReleaseNextWeapon();
			if (weapon != null)
			{
				// Launched with the aircraft's velocity at the munition's own position, so the
				// aircraft's rotation is included.
				weapon.Launch(OwnShip.Rigidbody.GetPointVelocity(weapon.transform.position));
				Game2.UI.FlightMessages2.AddMessage(weapon.Name + " released", Game2.UI.FlightMessageType.Flight, 5f);

				// If the weapon has radar, we're gonna need to update it.
				if (weapon.SeekerSignature == GuidanceType.SemiActiveRadar || weapon.SeekerSignature == GuidanceType.Command
					|| weapon.SeekerSignature == GuidanceType.Laser)
				{
					weapon.OnDestroyed += () =>
					{
						SupportedWeapons.Remove(weapon);
					};

					SupportedWeapons.Add(weapon);
				}
				LastLaunchedMunition = weapon;
			}

			// Detaches the released store from its station in StoresManagement.
			StoresManagement.RemoveStoreFromStation(weapon);


			if (launcher.LoadedWeaponCount > 0)
			{
				weaponGroups[selectedGroupIndex].Launchers.Enqueue(launcher);
			}
		}

		public void ReloadGun()
		{
			if (Gun != null)
				Gun.ReloadAmmo();
		}

		public void SwitchToNavMode()
		{
			IsNavMode = IsNavMode ? false : true;
		}

		// Groups up all the unique weapons into groups, sorts according to fire order. 
		private void ResetWeapons()
		{
			// OwnShip is first resolved here, so Update and ReleaseWeapon need ResetWeapons to
			// have run.
			OwnShip = GetComponentInParent<UniAircraft>();

			weaponGroups.Clear();
			selectedGroupIndex = 0;

			// Each launcher needs a distinct FireOrder, since SortedList.Add throws
			// ArgumentException on a duplicate key.
			SortedList<int, Launcher> launchersByFireOrder = new SortedList<int, Launcher>();
			foreach (Launcher launcher in StoresManagement.StationToLaunchers.Values)
				launchersByFireOrder.Add(launcher.FireOrder, launcher);

			Dictionary<string, WeaponGroup> groups = new Dictionary<string, WeaponGroup>();

			// Visited in ascending FireOrder, so each group's queue is in fire order.
			foreach (Launcher launcher in launchersByFireOrder.Values)
			{
				if (!groups.ContainsKey(launcher.LoadedWeaponName))
				{
					groups.Add(launcher.LoadedWeaponName, new WeaponGroup());
				}

				groups[launcher.LoadedWeaponName].AddLauncher(launcher);
				launcher.SetOwnshipForAllMunitions(OwnShip.Target);
			}

			foreach (WeaponGroup group in groups.Values)
			{
				weaponGroups.Add(group);
			}
		}
	}
}
