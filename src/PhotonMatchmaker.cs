using Photon;
using RALNEDEX;

/// <summary>
/// A plain class, not a component, so Start is an ordinary private method here.
/// </summary>
public class PhotonMatchmaker
{
    // Use this for initialization
    void Start()
    {
		
    }
}
