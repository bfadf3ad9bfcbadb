/*
 * Wraps a Photon player for its car and car colour choices: With creates the wrapper, the Car and
 * CarColor setters only store pending values, and Save writes both to the player's custom
 * properties. The getters read those properties instead and return -1 when a key is absent, so a
 * set value shows there only after Save.
 */
using UnityEngine;
using System.Collections;
using Photon;

public class PhotonPlayerHolder
{
    private const string CAR_PROPERTY = "player_car";

    private const string CAR_COLOR_PROPERTY = "car_color";

    public PhotonPlayer Player { get; internal set; }

    public static PhotonPlayerHolder With(PhotonPlayer player)
    {
        // Pending values start at 0, so a Save before any setter writes 0 for both.
        return new PhotonPlayerHolder() { Player = player };
    }

    private int carIndex = 0;
    public int Car
    {
        get
        {
            return Player.customProperties.ContainsKey(CAR_PROPERTY) ? (int)Player.customProperties[CAR_PROPERTY] : -1;
        }
        set
        {
            carIndex = value;
        }
    }

    private int carColorIndex = 0;
    public int CarColor
    {
        get
        {
            return Player.customProperties.ContainsKey(CAR_COLOR_PROPERTY) ?  (int)Player.customProperties[CAR_COLOR_PROPERTY] : -1;
        }
        set
        {
            carColorIndex = value;
        }
    }

    public PhotonPlayerHolder Save()
    {
        ExitGames.Client.Photon.Hashtable data = new ExitGames.Client.Photon.Hashtable();
        {
            // Add chosen car
            data.Add(CAR_PROPERTY, carIndex);

            // Add color
            data.Add(CAR_COLOR_PROPERTY, carColorIndex);
        }
        Player.SetCustomProperties(data);

        return this;
    }
}
