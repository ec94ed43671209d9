/*
 * Logs, once at start, the controller name and hardware GUID of every controller map held by the
 * first Rewired player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

namespace Falcon
{
    public class RebindTest : MonoBehaviour
    {
        private void Start()
        {
            Player player = RewiredUtils.Player;
            List<ControllerMap> maps = new List<ControllerMap>();
            // GetAllMaps fills the list that the caller supplies.
            player.controllers.maps.GetAllMaps( maps );
            foreach ( ControllerMap map in maps )
            {
                Guid id = map.hardwareGuid;
                Debug.Log( $"Name: {map.controller.name} GUID: {id}" );
            }
        }
    }
}
