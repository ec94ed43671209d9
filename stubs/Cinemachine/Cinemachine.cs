// Stand-in for Cinemachine: virtual cameras with priorities; the brain picks the live one and moves its Camera to it.
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        string Name { get; }
        int Priority { get; set; }
        Transform LookAt { get; set; }
        Transform Follow { get; set; }
        GameObject VirtualCameraGameObject { get; }
        bool IsValid { get; }
    }

    [System.Serializable]
    public struct LensSettings
    {
        public float FieldOfView, OrthographicSize, NearClipPlane, FarClipPlane, Dutch;
        public static LensSettings Default => new LensSettings { FieldOfView = 40f, OrthographicSize = 10f, NearClipPlane = 0.1f, FarClipPlane = 5000f };
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        public int m_Priority = 10;
        public string Name => name;
        public int Priority { get => m_Priority; set => m_Priority = value; }
        public virtual Transform LookAt { get; set; }
        public virtual Transform Follow { get; set; }
        public GameObject VirtualCameraGameObject => this == null ? null : gameObject;
        public bool IsValid => this != null;
        public void MoveToTopOfPrioritySubqueue() { }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = LensSettings.Default;
        public Transform m_LookAt, m_Follow;
        public override Transform LookAt { get => m_LookAt; set => m_LookAt = value; }
        public override Transform Follow { get => m_Follow; set => m_Follow = value; }
    }

    /// <summary>The live virtual camera is the active, enabled one with the highest priority.</summary>
    public class CinemachineBrain : MonoBehaviour
    {
        public Camera OutputCamera => GetComponent<Camera>();
        public ICinemachineCamera ActiveVirtualCamera =>
            FindObjectsOfType<CinemachineVirtualCameraBase>().OrderByDescending(v => v.Priority).FirstOrDefault();
        /// <summary>
        /// Always false: this stub cuts at once to the highest-priority camera, where Cinemachine
        /// blends between cameras as the brain's blend settings say.
        /// </summary>
        public bool IsBlending => false;

        void LateUpdate()
        {
            if (!(ActiveVirtualCamera is CinemachineVirtualCameraBase v)) return;
            transform.SetPositionAndRotation(v.transform.position, v.transform.rotation);
            var cam = OutputCamera;
            // Only the field of view is copied; the Cinemachine brain applies the whole lens,
            // including clip planes and orthographic size.
            if (cam != null && v is CinemachineVirtualCamera vc) cam.fieldOfView = vc.m_Lens.FieldOfView;
        }
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        public Vector3 m_DefaultVelocity = Vector3.down;
        /// <summary>How many impulses were generated, and the last one's velocity.</summary>
        public int ImpulseCount { get; private set; }
        public Vector3 LastImpulse { get; private set; }
        public void GenerateImpulse() => GenerateImpulse(m_DefaultVelocity);
        public void GenerateImpulse(float force) => GenerateImpulse(m_DefaultVelocity * force);
        public void GenerateImpulse(Vector3 velocity) { ImpulseCount++; LastImpulse = velocity; }
        public void GenerateImpulseAt(Vector3 position, Vector3 velocity) => GenerateImpulse(velocity);
    }
}
