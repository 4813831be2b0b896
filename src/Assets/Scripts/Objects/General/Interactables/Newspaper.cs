/*
 * A document pickup tied to one NewspaperType. At Start it destroys itself unless the player
 * arrived from previousScene and has not yet obtained this type. Taking it records the type in
 * ProgressionManager, plays sounds, starts the pickup dialogue and removes the object.
 */
using UnityEngine;
using UnityEngine.Events;

public class Newspaper : MonoBehaviour, IInteractable {

    /// <summary>
    /// Each value is a separate bit, so types can be combined into one mask.
    /// </summary>
    [System.Flags]
    public enum NewspaperType {
        Office_Sickroom             = 1 << 0,
        Office_Prison               = 1 << 1,
        Cafeteria_Backyard_Unseasoned             = 1 << 2,
        Cafeteria_Backyard_Seasoned             = 1 << 3,
        Cafeteria_Sickroom          = 1 << 4,
        ElectroshockWard_Sickroom   = 1 << 5,
        ElectroshockWard_Prison     = 1 << 6,
        Bathhouse_NightmareI        = 1 << 7,
        Bathhouse_NightmareII       = 1 << 8,
        Bathhouse_Prison            = 1 << 9
    }

    public NewspaperType newspaperType;
    [ScenePicker(false)] public string previousScene;

    public string[] pickUpDialogue;

    public UnityEvent onPickUp;

    [Header("SFX")]
    public AudioClipCollectionObject pickUpSFX;

    private PlayerController player;

    string IInteractable.Prompt {
        get {
            return "Take Document";
        }
    }

    bool IInteractable.CanInteract {
        get {
            return true;
        }
    }

    private void Awake() {
        player = FindObjectOfType<PlayerController>();
    }

    private void Start() {
        // Either condition removes it, so a document appears only on the matching route and only
        // once.
        if (MapManager.previousScene != previousScene || ProgressionManager.HasNewspaper(newspaperType)) {
            Destroy(gameObject);
        }
    }

    void IInteractable.Interact() {
        onPickUp.Invoke();
        ProgressionManager.ObtainNewspaper(newspaperType);
        player.PickUpSFX();
        Manager.GetInstance<AmbienceManager>().PlayGlobalSFX(pickUpSFX.Get(), 1.0f);
        Manager.GetInstance<DialogueManager>().TalkPlayer(pickUpDialogue);
        Destroy(gameObject);
    }
}
