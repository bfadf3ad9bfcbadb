/*
 * Track checkpoint data: a start/finish flag plus a link to the following checkpoint.
 */
using UnityEngine;
using RALNEDEX;
using UnityEngine.Events;

public class Checkpoint : MonoBehaviour
{
    public bool isStartFinish;

    public Checkpoint next;
}
