/*
 * Switches three groups of a car's objects on or off with SetActive; each public setter passes its
 * own array to one shared loop.
 */
namespace RALNEDEX
{
    using UnityEngine;

    /// <summary>
    /// Shows or hides a car's lights, back lights and interior.
    /// </summary>
    public class VehicleVisuals : MonoBehaviour
    {
        /// <summary>
        /// Empty by default, so a setter on a car with none of these parts does nothing.
        /// </summary>
        public GameObject[] lights = new GameObject[0];
        public GameObject[] backLights = new GameObject[0];
        public GameObject[] saloon = new GameObject[0];

        public void SetLightsEnable(bool value)
        {
            SetActive(lights, value);
        }

        public void SetBackLightsEnable(bool value)
        {
            SetActive(backLights, value);
        }

        public void SetSaloonVisible(bool value)
        {
            SetActive(saloon, value);
        }

        private void SetActive(GameObject[] objects, bool value)
        {
            foreach (GameObject obj in objects)
            {
                obj.SetActive(value);
            }
        }
    }
}
