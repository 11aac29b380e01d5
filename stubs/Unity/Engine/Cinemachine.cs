// Stand-in for Unity.Cinemachine (CinemachineCamera, CinemachinePositionComposer, CinemachineBrain) and URP's PixelPerfectCamera: settings only, not the real packages.
using UnityEngine;
namespace Unity.Cinemachine
{
    [DefaultExecutionOrder(1000)]
    public class CinemachineCamera : MonoBehaviour
    {
        public Transform Follow;
        public bool PreviousStateIsValid { get; set; }
        public void ForceCameraPosition(Vector3 pos, Quaternion rot) { transform.SetPositionAndRotation(pos, rot); PreviousStateIsValid = true; }
        /// <summary>
        /// Snaps straight to Follow plus the composer offset each LateUpdate, keeping its z, with
        /// none of Cinemachine's damping.
        /// </summary>
        void LateUpdate()
        {
            if (!Follow) return;
            var composer = GetComponent<CinemachinePositionComposer>();
            var p = Follow.position + (composer && composer.enabled ? composer.TargetOffset : Vector3.zero);
            transform.position = new Vector3(p.x, p.y, transform.position.z); PreviousStateIsValid = true;
        }
    }
    public class CinemachinePositionComposer : MonoBehaviour { public Vector3 TargetOffset; }
    public class CinemachineBrain : MonoBehaviour
    {
        public enum UpdateMethods { FixedUpdate, LateUpdate, SmartUpdate, ManualUpdate }
        public enum BrainUpdateMethods { FixedUpdate, LateUpdate }
        public UpdateMethods UpdateMethod = UpdateMethods.SmartUpdate;
        public BrainUpdateMethods BlendUpdateMethod = BrainUpdateMethods.LateUpdate;
    }
}
namespace UnityEngine.Rendering.Universal
{
    public class PixelPerfectCamera : MonoBehaviour
    {
        public enum GridSnapping { None, PixelSnapping, UpscaleRenderTexture }
        public GridSnapping gridSnapping { get; set; }
    }
}
