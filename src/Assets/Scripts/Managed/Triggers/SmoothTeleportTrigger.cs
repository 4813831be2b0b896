/*
 * Interactable that fades the screen to black, teleports the frozen player, waits, fades back in,
 * then raises onWarpEnd.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(BoxCollider))]
[ExecuteInEditMode]
public class SmoothTeleportTrigger : MonoBehaviour, IInteractable
{
    public string prompt;
    public Transform destination;
    public Image fader;
    private PlayerController player;
    private BoxCollider boxCollider;
    public UnityEvent onWarpEnd;
    public string Prompt => prompt;
    public bool CanInteract => true;
    private void Awake()
    {
        player = FindObjectOfType<PlayerController>();
        boxCollider = GetComponent<BoxCollider>();
    }
    public void Interact()
    {
        StartCoroutine(Teleport());
    }
    private IEnumerator Teleport()
    {
        player.Freeze(val: true);
        float t = 0f;
        // Alpha rises by deltaTime each frame, so the fade to black takes about one second.
        while (t <= 1f)
        {
            t += Time.deltaTime;
            fader.color = new Color(0f, 0f, 0f, t);
            yield return null;
        }
        // The player is placed at the destination and turned to its yaw only, not its pitch or
        // roll.
        player.Teleport(destination.position, destination.eulerAngles.y);
        yield return new WaitForSeconds(2f);
        t = 0f;
        // Movement is restored before the fade-in starts, so the player can move while the screen
        // clears.
        player.Freeze(val: false);
        while (t <= 1f)
        {
            t += Time.deltaTime;
            fader.color = new Color(0f, 0f, 0f, 1f - t);
            yield return null;
        }
        onWarpEnd.Invoke();
    }
    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(1f, 0f, 0.5f, 0.5f);
        Gizmos.matrix = base.transform.localToWorldMatrix;
        // Draws the collider's box in the trigger's local space as a translucent magenta cube.
        // ExecuteInEditMode makes Awake fill boxCollider in the editor as well.
        Gizmos.DrawCube(boxCollider.center, boxCollider.size);
    }
}
