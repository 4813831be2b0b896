/*
 * A sealed plug that can be inspected once per instance. Whether any plug has been inspected is
 * kept under the save name "PlugShut". Start loads that flag, the first inspection shows the
 * longer dialogue and saves, and later plugs show the shorter one.
 */
using DevConsole;
using UnityEngine;
using UnityEngine.Events;

public class PlugShut : MonoBehaviour, IInteractable, ISavable, ILoadable {

    /// <summary>
    /// Not saved, so each instance accepts one interaction for its lifetime.
    /// </summary>
    private bool hasInteracted;
    private bool hasInspected;

    private DialogueManager dialogueManager;

    string IInteractable.Prompt {
        get {
            return "Inspect";
        }
    }

    bool IInteractable.CanInteract {
        get {
            return !hasInteracted;
        }
    }

    private void Start() {
        dialogueManager = Manager.GetInstance<DialogueManager>();
        SaveManager.Load(this, "PlugShut", "", false);
    }

    void IInteractable.Interact() {
        hasInteracted = true;
        if (!hasInspected) {
            dialogueManager.TalkPlayer(new string[] { "What is this?",
                                          "Looks like... a plug?",
                                          "And it's glued shut?",
                                          "What is going on?"});
            dialogueManager.PlayerThinkSFX();
            hasInspected = true;
            SaveManager.Save(this);
        }
        else {
            dialogueManager.TalkPlayer(new string[] { "Another plug!",
                                          "But this one's sealed as well."});
            dialogueManager.PlayerThinkSFX();
        }
    }

    public bool Save(out SaveTree tree, out string name) {
        tree = new SaveTree();
        name = "PlugShut";
        tree.AddBranch(new SaveTreeBranch("HasInspectedPlug", hasInspected));
        return true;
    }

    /// <summary>
    /// A missing branch leaves hasInspected false, so a fresh save gets the first-time dialogue.
    /// </summary>
    public void Load(in SaveTree tree) {
        if (tree.GetBranch("HasInspectedPlug", out SaveTreeBranch branch)) {
            hasInspected = (bool)branch.value;
        }
    }
}
