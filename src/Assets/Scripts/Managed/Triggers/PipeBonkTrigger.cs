/*
 * Lets the player inspect a low pipe once and hear a spoken hint. Makes the Wolfram shower
 * character bonk its head when its object enters this collider.
 */
using UnityEngine;

public class PipeBonkTrigger : MonoBehaviour, IInteractable
{
    private PlayerController player;
    public WolframShower wolframShower;
    private bool pipeInspected;
    string IInteractable.Prompt => "Inspect";
    bool IInteractable.CanInteract
    {
        get
        {
            // Inspection is offered only before it has happened, and only while the shower has
            // neither bonked nor is in the Bonked state.
            if (!pipeInspected && !wolframShower.hasBonked)
            {
                return !(wolframShower.state == WolframShower.States.Bonked);
            }
            return false;
        }
    }
    void IInteractable.Interact()
    {
        Manager.GetInstance<DialogueManager>().TalkPlayer("This pipe is installed pretty low.", "Someone tall could hit their head on this.");
        Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
        pipeInspected = true;
    }
    private void OnTriggerEnter(Collider other)
    {
        // The shower is matched by GameObject name, not by reference.
        if (other.gameObject.name.Equals(wolframShower.gameObject.name))
        {
            wolframShower.Bonk();
        }
    }
}
