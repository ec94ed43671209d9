/*
 * Extension that resolves a parameter name to its id through the emitter's event description.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

namespace Falcon.Audio
{
    public static class StudioEventEmitterExtensions
    {
        public static PARAMETER_ID GetParameterIdByName(this StudioEventEmitter emitter, string parameter)
        {
            // The result code is discarded; the id is whatever the out description holds after the
            // call.
            emitter.EventDescription.getParameterDescriptionByName(parameter,
                                                                   out PARAMETER_DESCRIPTION paramDescription);
            return paramDescription.id;
        }
    }
}
