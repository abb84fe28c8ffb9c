using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// World camera that stays centred on the local player while they move. Attach it to the
    /// main camera; it picks up the local player once the client has one.
    /// </summary>
    [AddComponentMenu("SelroVan/Camera Follow")]
    public class CameraFollow : MonoBehaviour
    {
        /// <summary>How quickly the camera catches up. Higher is tighter; 0 snaps instantly.</summary>
        [Tooltip("How quickly the camera catches up. Higher is tighter; 0 snaps instantly.")]
        public float Smoothing = 8f;

        /// <summary>Where the camera sits relative to what it follows.</summary>
        [Tooltip("Where the camera sits relative to what it follows.")]
        public Vector3 Offset = new Vector3(0f, 0f, -10f);

        private Transform target;

        private void LateUpdate()
        {
            if (target == null)
            {
                // Polled every frame until the client has a local player; before that the camera
                // stays where it is.
                var local = Mirror.NetworkClient.localPlayer;
                if (local == null) { return; }
                target = local.transform;
            }

            // The default offset of -10 on z keeps the camera in front of the 2D scene.
            Vector3 goal = target.position + Offset;
            // The factor 1 - e^(-Smoothing*dt) is independent of frame rate: with Smoothing 8 and
            // dt 0.016 about 12% of the gap closes each frame. Zero or a negative value snaps.
            transform.position = (Smoothing <= 0f)
                ? goal
                : Vector3.Lerp(transform.position, goal, 1f - Mathf.Exp(-Smoothing * Time.deltaTime));
        }

        /// <summary>Drop the target so a different character (e.g. on a new enter) is re-acquired.</summary>
        public void Clear()
        {
            // The stored transform is otherwise kept, so a new local player is only picked up
            // after this call or after the old one is destroyed.
            target = null;
        }
    }
}
