/*
 * A box trigger volume that fires when the player, or a chosen character, enters: once, or every
 * time if retriggerable. Firing runs text commands that load or unload maps, then invokes
 * unityEvent. It runs in edit mode so that Awake caches the collider for the gizmo, which is
 * tinted by the first command.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(BoxCollider)), RequireComponent(typeof(Rigidbody)), ExecuteInEditMode]
public class GameplayTrigger : MonoBehaviour {

    public string[] commands = new string[0];
    public Character customCharacterTarget;
    public bool retriggerable;
    private bool triggered;

    private BoxCollider col;
    public UnityEvent unityEvent;

    [Header("Arguments")]
    public AudioClip audioClipArgument;

    private void Awake() {
        col = GetComponent<BoxCollider>();
    }

    private void OnTriggerEnter(Collider other) {
        if (customCharacterTarget == null) {
            if (!triggered && other.gameObject.tag == "Player") {
                Trigger();
            }
        }
        else {
            if (!triggered) {
                if (other.gameObject.TryGetComponent(out Character character)) {
                    if (customCharacterTarget.Equals(character)) {
                        Trigger();
                    }
                }
            }
        }
    }

    private void Trigger() {
        ExecuteCommand();
        unityEvent.Invoke();
        if (!retriggerable) {
            triggered = true;
        }
    }

    public void ExecuteCommand() {
        foreach (string command in commands) {
            // "Save Progress" is accepted but skipped here.
            if (command == "Save Progress") {
                continue;
            }

            // Only the first two space-separated tokens count, so "LoadMap X" loads X additively;
            // other verbs are ignored.
            string[] splitString = command.Split(' ');
            if (splitString[0] == "LoadMap") {
                MapManager.LoadAsyncAdditive(splitString[1]);
            }
            else if (splitString[0] == "UnloadMap") {
                MapManager.UnloadAsync(splitString[1]);
            }
        }
    }

    private void OnDrawGizmos() {
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.localScale);
        // The hue comes from the hash of the first command, so triggers that share a first command
        // share a color; the gizmo is black when there are no commands.
        Color color = commands.Length > 0 ? Color.HSVToRGB(Mathf.Abs(commands[0].GetHashCode()) % 256 / 255.0f, 0.5f, 1.0f) : Color.black;
        color.a = 0.5f;
        Gizmos.color = color;
        Gizmos.DrawCube(col.center, col.size);
    }
}
