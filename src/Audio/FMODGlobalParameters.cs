/*
 * Static helper for FMOD Studio global parameters. Names are resolved to PARAMETER_IDs through the
 * Studio system once and cached in a shared dictionary, and values can be set by id or by name.
 * Failures are logged rather than thrown.
 */
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

namespace Falcon.Audio
{
    public static class FMODGlobalParameters
    {
        /// <summary>
        /// Shared by all callers for the app's lifetime; only successful lookups are stored.
        /// </summary>
        static Dictionary<string, PARAMETER_ID> nameToID = new();


        public static PARAMETER_ID GetParameterIDFromName(string name)
        {
            if (nameToID.TryGetValue(name, out PARAMETER_ID cachedID))
                return cachedID;

            FMOD.RESULT result = RuntimeManager.StudioSystem.getParameterDescriptionByName(name,
                out PARAMETER_DESCRIPTION paramDescription);


            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError($"Could not get parameter {name}.\n{result}");
                // A default id is returned and not cached, so the next call with this name queries
                // FMOD again.
                return new PARAMETER_ID();
            }

            nameToID.Add(name, paramDescription.id);

            return paramDescription.id;
        }


        public static void SetParameterValue(PARAMETER_ID id, float value)
        {
            FMOD.RESULT result = RuntimeManager.StudioSystem.setParameterByID(id, value);

            if (result != FMOD.RESULT.OK)
            {
                Debug.LogWarning($"Could not set parameter.\n{result}");
            }
        }

        /// <summary>
        /// Resolves the name on every call, hitting the cache after the first success. Code that
        /// sets a value often can resolve once and use the id overload.
        /// </summary>
        public static void SetParameterValue(string parameterName, float value)
        {
            PARAMETER_ID paramID = GetParameterIDFromName(parameterName);

            FMOD.RESULT result = RuntimeManager.StudioSystem.setParameterByID(paramID, value);

            if (result != FMOD.RESULT.OK)
            {
                Debug.LogWarning($"Could not set parameter.\n{result}");
            }
        }
    }
}
