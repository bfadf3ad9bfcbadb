// Stand-in for the vehicle physics library (EVP): a plain model, not real car physics. Each fixed
// step the car speeds up or slows down toward throttle times its top speed, brakes toward 0,
// turns with the steering while it moves, and moves through its Rigidbody.
using UnityEngine;

namespace EVP
{
    public class VehicleController : MonoBehaviour
    {
        public float steerInput;
        public float throttleInput;
        public float brakeInput;
        public float handbrakeInput;

        public float maxSpeed = 8f;
        public float acceleration = 4f;
        public float brakeDeceleration = 20f;
        public float turnRate = 60f;
        public float grip = 10f;

        float speed;

        void FixedUpdate()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            float step = Time.deltaTime;
            if (body)
            {
                speed = Vector3.Dot(body.velocity, transform.forward);
            }
            speed = Mathf.MoveTowards(speed, throttleInput * maxSpeed, acceleration * step);
            speed = Mathf.MoveTowards(speed, 0f, Mathf.Clamp01(brakeInput + handbrakeInput) * brakeDeceleration * step);
            transform.rotation = Quaternion.Euler(0f, steerInput * turnRate * (speed / maxSpeed) * step, 0f) * transform.rotation;
            if (body)
            {
                body.velocity = transform.forward * speed;
                body.angularVelocity = Vector3.MoveTowards(body.angularVelocity, Vector3.zero, grip * step);
            }
            else
            {
                transform.position += transform.forward * (speed * step);
            }
        }
    }
}
