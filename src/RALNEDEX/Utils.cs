namespace RALNEDEX
{
    using EVP;
    using UnityEngine;

    public static class Utils
    {
        /// <summary>
        /// Turns off the network scripts of a car used offline.
        /// </summary>
        public static void DisableMultiplayerComponents(GameObject obj)
        {
            foreach (Photon.MonoBehaviour component in obj.GetComponentsInChildren<Photon.MonoBehaviour>())
            {
                component.enabled = false;
            }
        }

        /// <summary>
        /// Makes a car a still showcase: no driving, no detection, no physics or network. Tuning,
        /// locker and visuals stay.
        /// </summary>
        public static void ClearGameObject(GameObject obj)
        {
            foreach (VehicleController controller in obj.GetComponentsInChildren<VehicleController>())
            {
                controller.enabled = false;
            }
            foreach (CollidersDetector detector in obj.GetComponentsInChildren<CollidersDetector>())
            {
                detector.enabled = false;
            }
            foreach (Rigidbody body in obj.GetComponentsInChildren<Rigidbody>())
            {
                body.isKinematic = true;
            }
            foreach (Collider collider in obj.GetComponentsInChildren<Collider>())
            {
                collider.enabled = false;
            }
            DisableMultiplayerComponents(obj);
        }

        /// <summary>
        /// True while the object shows, that is while it is active in the hierarchy.
        /// </summary>
        public static bool GetActive(this GameObject obj)
        {
            return obj.activeInHierarchy;
        }
    }
}
