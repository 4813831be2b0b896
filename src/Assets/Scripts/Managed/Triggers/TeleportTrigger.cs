/*
 * Moves the player on entry, either to a fixed world point or by an offset from where the player
 * stands.
 */
using UnityEngine;

public class TeleportTrigger : Trigger
{
    public enum TeleportType
    {
        Absolute,
        Relative
    }
    public TeleportType teleportType = TeleportType.Relative;
    private PlayerController player;
    public Vector3 offset;
    private void Awake()
    {
        base.Awake();
        player = FindObjectOfType<PlayerController>();
    }
    private new void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        // Resets the local-space matrix set by the base, so the spheres mark world positions. The
        // Relative preview is measured from the trigger, not from the player.
        Gizmos.matrix = Matrix4x4.identity;
        Gizmos.color = Color.red;
        switch (teleportType)
        {
        case TeleportType.Absolute:
            Gizmos.DrawWireSphere(offset, 0.5f);
            break;
        case TeleportType.Relative:
            Gizmos.DrawWireSphere(base.transform.position + offset, 0.5f);
            break;
        }
    }
    public override bool OnTrigger()
    {
        switch (teleportType)
        {
        case TeleportType.Absolute:
            player.Teleport(offset);
            break;
        case TeleportType.Relative:
            // Example: a player at (2,0,1) with offset (0,5,0) lands at (2,5,1).
            player.Teleport(player.transform.position + offset);
            break;
        }
        return true;
    }
}
