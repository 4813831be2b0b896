/*
 * Plays a player monologue and a think sound on entry, unless dialogue is already queued.
 */
using UnityEngine;

public class PlayerMonologueTrigger : Trigger
{
    public string[] monologue;
    public AudioClip thinkSFX;
    private DialogueManager dialogueManager;
    private void Start()
    {
        dialogueManager = Manager.GetInstance<DialogueManager>();
    }
    public override bool OnTrigger()
    {
        if (dialogueManager.IsQueueOccupied)
        {
            // Returning false keeps the base trigger unfired, so the monologue can play on a later
            // entry.
            return false;
        }
        dialogueManager.TalkPlayer(monologue);
        Manager.GetInstance<AmbienceManager>().PlayGlobalSFX(thinkSFX);
        return true;
    }
}
