/*
 * Warps the Hauser enemy to a fixed destination when the player walks into this trigger.
 */
using UnityEngine;

public class HauserTeleportTrigger : Trigger
{
    public bool checkVision = true;
    public Transform destination;
    private Hauser hauser;
    private PlayerController player;
    private void Awake()
    {
        base.Awake();
        hauser = FindObjectOfType<Hauser>();
        player = FindObjectOfType<PlayerController>();
    }
    public override bool OnTrigger()
    {
        if (checkVision)
        {
            // An angle of at most 90 degrees means the destination is in front of the player. If
            // either check fails, false is returned and the base trigger stays unfired, so a later
            // entry can try again.
            return Vector3.Angle(player.transform.forward, (destination.position - player.transform.position).normalized) <= 90f && hauser.TryWarp(destination.position);
        }
        hauser.Warp(destination.position);
        return true;
    }
}
