/*
 * A hit pushes the car backwards with one impulse of size impact, then ends the bullet on all
 * clients and spawns an Explosion effect.
 */
using UnityEngine;

public class BulletEffectSlowDown : BulletEffect
{
    public float impact = 5000;
    
    public override void Hit(GameObject car)
    {
        car.GetComponent<Rigidbody>().AddForce(-car.transform.forward * impact, ForceMode.Impulse);
        PreFinish();
    }
    
    [PunRPC]
    public override void Finish()
    {
        Object.Instantiate(Resources.Load("Explosion"), transform.position, transform.rotation);
        Object.Destroy(gameObject);
    }
}
