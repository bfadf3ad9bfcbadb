/*
 * Base bullet: touching a "World"-tagged trigger ends it here and, through the Finish RPC, on the
 * other clients. Subclasses override Hit and Finish.
 */
using UnityEngine;

public class BulletEffect : Photon.PunBehaviour
{
    public virtual void Hit(GameObject car)
    {
    }
    
    public void OnTriggerEnter(Collider other)
    {
        if (other.tag == "World")
        {
            PreFinish();
        }
    }
    
    public void PreFinish()
    {
        Finish();
        photonView.RPC("Finish", PhotonTargets.Others);        
    }
    
    [PunRPC]
    public virtual void Finish()
    {
        Object.Destroy(gameObject);
    }
}
