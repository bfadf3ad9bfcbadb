/*
 * Hit only stores the car, and the spin is applied over later physics steps. Each FixedUpdate adds
 * torque about the car's up axis while rotationTime lasts. After that, the bullet ends on all
 * clients with an Explosion.
 */
using UnityEngine;

public class BulletEffectSpin : BulletEffect
{
    public float impact = 5000;
    public float rotationTime = 0.5f;
    private GameObject car;

    public override void Hit(GameObject car)
    {
        this.car = car;
    }
    
    public void FixedUpdate()
    {
        
        if (car)
        {
            if (rotationTime > 0)
            {
                car.GetComponent<Rigidbody>().AddTorque(car.transform.up * impact, ForceMode.VelocityChange);
                // With the default 0.5 s and a 0.02 s fixed step, torque is added for about 25
                // steps.
                rotationTime -= Time.fixedDeltaTime;
            }
            else
            {
                // Cleared so that the physics steps left before the deferred destroy do not finish
                // it again.
                car = null;
                PreFinish();
            }
        }
    }
    
    [PunRPC]
    public override void Finish()
    {
        Object.Instantiate(Resources.Load("Explosion"), transform.position, transform.rotation);
        Object.Destroy(gameObject);
    }
}
