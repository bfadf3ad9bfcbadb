using UnityEngine;

/// <summary>
/// A pick-up: driving into it takes it away on this and every other client.
/// </summary>
public class CollectableEffect : Photon.PunBehaviour
{
    public void EventHit(GameObject car)
    {
        Finish();
        photonView.RPC("Finish", PhotonTargets.Others);
    }

    [PunRPC]
    public void Finish()
    {
        Object.Destroy(gameObject);
    }
}
