using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collided while any collider that is not a trigger touches this object, so a car does not count
/// the end point it drives into, while the end point counts the car.
/// </summary>
public class CollidersDetector : MonoBehaviour
{
    private HashSet<Collider> touching = new HashSet<Collider>();

    public bool IsCollided()
    {
        return touching.Count > 0;
    }

    public void Reset()
    {
        touching.Clear();
    }

    void OnCollisionEnter(Collision collision)
    {
        Add(collision.collider);
    }

    void OnCollisionExit(Collision collision)
    {
        touching.Remove(collision.collider);
    }

    void OnTriggerEnter(Collider other)
    {
        Add(other);
    }

    void OnTriggerExit(Collider other)
    {
        touching.Remove(other);
    }

    private void Add(Collider other)
    {
        if (!other.isTrigger)
        {
            touching.Add(other);
        }
    }
}
