namespace RALNEDEX
{
    using UnityEngine;

    /// <summary>
    /// A car's camera points: the chase distance, the driver's seat and the three mirrors.
    /// </summary>
    public class VehicleConfig : MonoBehaviour
    {
        public float viewDistance = 10f;
        [Space]
        public Transform driverView;
        public Transform leftMirrorView;
        public Transform rightMirrorView;
        public Transform backView;
    }
}
