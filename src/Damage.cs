/*
 * Trigger handler on a car that runs only on the client owning that car. Bullets owned by someone
 * else apply their Hit to this car, and collectables get EventHit with it.
 */
using UnityEngine;

public class Damage : Photon.MonoBehaviour
{
    void Start()
    {
    }
    
    void Update()
    {
    }
    
    void OnTriggerEnter(Collider other)
    {
        if (photonView.owner != PhotonNetwork.player)
        {
            return;
        }
        
        if (other.tag == "Bullet")
        {
            BulletEffect bullet = other.GetComponent<BulletEffect>();
            
            // A player's own bullets never hit their own car.
            if (photonView.owner != bullet.photonView.owner)
            {
                bullet.Hit(gameObject);
            }
        }
        else if (other.tag == "Collectable")
        {
            CollectableEffect collectable = other.GetComponent<CollectableEffect>();
            collectable.EventHit(gameObject);
        }
    }
}
