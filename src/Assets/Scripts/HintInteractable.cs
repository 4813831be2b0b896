/*
 * A trigger box that gives the player a spoken hint. The prompt is either the custom text or one
 * of three random phrases. Interacting plays the hint lines and a global sound, fires onInteract
 * and, unless the hint is retriggerable, destroys the object. The box is also drawn in the editor.
 */
using DevConsole;
using UnityEngine;
using UnityEngine.Events;

[ExecuteInEditMode]
[RequireComponent(typeof(BoxCollider))]
public class HintInteractable : MonoBehaviour, IInteractable
{
    readonly string[] possiblePrompts = new [] { "What's this?", "Could be interesting!", "Might be of note!" };

    private string prompt;
    public string customPrompt = string.Empty;

    private DialogueManager dialogueManager;
    private bool canInteract = true;

    public AudioClip hintSFX;
    public string[] hint;
    public bool isRetriggerable = false;

    public UnityEvent onInteract;

    private BoxCollider boxCollider;

    string IInteractable.          Prompt => prompt;
    /// <summary>
    /// Unavailable while the dialogue queue is busy, so a hint waits for current dialogue to
    /// finish.
    /// </summary>
    bool   IInteractable.CanInteract => !dialogueManager.IsQueueOccupied && canInteract;

    private void Awake()
    {
        boxCollider = GetComponent<BoxCollider>();
    }

    private void Start()
    {
        if (customPrompt != string.Empty)
        {
            prompt = customPrompt;
        }
        else
        {
            prompt = RandomArrayExtensions.GetRandom(possiblePrompts);
        }

        dialogueManager = Manager.GetInstance<DialogueManager>();
    }

    public void Interact()
    {
        // An empty hint array still plays the sound and fires the event.
        if(hint.Length != 0)
        {
            dialogueManager.TalkPlayer(hint);
        }

        Manager.GetInstance<AmbienceManager>().PlayGlobalSFX(hintSFX);

        onInteract.Invoke();

        if(!isRetriggerable) {
            Destroy(gameObject);
        }
    }
    void OnDrawGizmos()
    {
        // Draws a half-transparent orange cube. The matrix puts it in the object's local space, so
        // it matches the collider's center and size.
        Gizmos.color = new Color(1, 0.5f, 0, 0.5f);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawCube(boxCollider.center, boxCollider.size);
    }
}
