using Falcon.UniversalAircraft;
using UnityEngine;

namespace Falcon.Cockpits
{
    /// <summary>
    /// The cockpit model the cockpit camera sits in: its displays are shown while that camera is on,
    /// and it is bound to the aircraft whose instruments it shows.
    /// </summary>
    public class Cockpit : MonoBehaviour
    {
        /// <summary>Instrument displays, shown only while the cockpit camera is active.</summary>
        public GameObject Displays;

        /// <summary>The aircraft the cockpit belongs to.</summary>
        public UniAircraft Ownship { get; private set; }

        /// <summary>Binds the cockpit to an aircraft.</summary>
        public void SetOwnShip(UniAircraft ownship)
        {
            Ownship = ownship;
        }

        /// <summary>Shows or hides the displays.</summary>
        public void ShowDisplays(bool isShown)
        {
            if (Displays != null)
            {
                Displays.SetActive(isShown);
            }
        }

        /// <summary>Removes the cockpit.</summary>
        public void DestroyCockpit()
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// A rolling digit drum of a cockpit counter; Place says which decimal place it shows.
    /// </summary>
    public class DigitDrum : MonoBehaviour
    {
        /// <summary>Decimal place of a drum.</summary>
        public enum Place
        {
            Ones,
            Tens,
            Hundreds,
            Thousands,
            TenThousands
        }
    }
}
