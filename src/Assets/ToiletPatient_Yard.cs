/*
 * Drives a yard NPC through a fixed arc: a first talk, a wait while the player finds the pocket
 * watch, a second talk that hands it over, then gone. Interact starts each talk, but only from the
 * two idle waiting states. The shared NPC hooks Advance and OnCancelDialoge move the state on when
 * a dialogue finishes or is cut short. NUpdate polls the player's inventory to unlock the
 * hand-over. The persisted ProgressionManager flags decide in NStart whether the NPC exists in the
 * scene at all.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;

public class ToiletPatient_Yard : NPC, IInteractable
{
    /// <summary>
    /// Encounter states mean a dialogue is running, Waiting states lie between dialogues, and Gone
    /// is terminal: no branch below leaves it.
    /// </summary>
    public enum ProgressionStates
    {
        Waiting1,
        Encounter1,
        Waiting2,
        Waiting3,
        Encounter2,
        Gone
    }
    public ProgressionStates progressionStates;

    [Header("Dialogue")]
    public AudioClip talk;

    string IInteractable.Prompt
    {
        get
        {
            // Waiting3 is entered only after NUpdate has seen the watch in the inventory, so this
            // prompt appears only when the player can deliver it.
            if (progressionStates == ProgressionStates.Waiting3)
                return "Give Pocket Watch";
            return "Talk";
        }
    }
    bool IInteractable.CanInteract
    {
        get
        {
            // Only Waiting1 and Waiting3 accept input. This keeps Interact from restarting a
            // running dialogue and blocks the NPC while it waits for the watch or has gone.
            switch (progressionStates)
            {
                case ProgressionStates.Waiting1:
                    return true;
                case ProgressionStates.Waiting3:
                    return true;
            }
            return false;
        }
    }
    void IInteractable.Interact()
    {
        switch (progressionStates)
        {
            case ProgressionStates.Waiting1:
                Encounter1();
                break;
            case ProgressionStates.Waiting3:
                Encounter2();
                // The flag is set and saved as soon as the second dialogue starts, so the
                // hand-over counts even if the player cancels that dialogue.
                ProgressionManager.toiletPatientHasWatch = true;
                ProgressionManager.Save();
                break;
        }
    }

    protected override void NStart()
    {
        // The NPC exists only between the water being delivered and the watch being handed over;
        // with water given and no watch yet, neither condition holds and it stays.
        if (ProgressionManager.toiletPatientHasWatch || !ProgressionManager.toiletPatientHasWater)
            Destroy(gameObject);
    }
    protected override void NUpdate()
    {
        // Polled every frame while waiting. Once the player carries the watch, the NPC turns idle
        // and Waiting3 makes it interactable again.
        if (progressionStates == ProgressionStates.Waiting2)
        {
            if (player.HasItem(GeneralPickup.PickupType.PocketWatch))
            {
                animator.CrossFadeInFixedTime("Idle", 0.2f);
                progressionStates = ProgressionStates.Waiting3;
            }
        }
    }

    public override void Advance()
    {
        // Encounter1 ending drops back to waiting for the watch, and Encounter2 ending closes the
        // arc; any other state ignores the call.
        switch (progressionStates)
        {
            case ProgressionStates.Encounter1:
                animator.CrossFadeInFixedTime("Retract", 0.2f);
                progressionStates = ProgressionStates.Waiting2;
                cb.Stop();
                break;
            case ProgressionStates.Encounter2:
                animator.CrossFadeInFixedTime("Retract", 0.2f);
                progressionStates = ProgressionStates.Gone;
                cb.Stop();
                break;
        }
    }
    public override void OnCancelDialoge()
    {
        // Walked away from before he could ask, he waits to be talked to again
        if (progressionStates == ProgressionStates.Encounter1)
        {
            progressionStates = ProgressionStates.Waiting1;
            cb.Stop();
            return;
        }
        // Any other state, including a cancelled hand-over dialogue, ends the arc, since the watch
        // flag was already saved in Interact.
        animator.CrossFadeInFixedTime("Retract", 0.2f);
        progressionStates = ProgressionStates.Gone;
        cb.Stop();
    }

    /// <summary>
    /// Restarts the talk clip from the beginning before queuing the lines. The state is then set to
    /// the running encounter so Advance and OnCancelDialoge take the right branch.
    /// </summary>
    public void Encounter1()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        Manager.GetInstance<DialogueManager>().Talk(this, new string[]
        {
            "Didn't expect me to be here, did you?",
            "I hope that old hag Heideltraut didn't rough you up too bad.",
            "Anyway, one might say I'm on a secret mission!",
            "Can't say what it's about but it's of high importance!",
            "And to complete it I need my <color=#FF2F2F>golden pocket watch</color> back.",
            "Heideltraut took it from me once because I was \"making too many demands\" or something.",
            "She probably tossed it in the garbage that's why I suspected it to be around here.",
            "I talked to the garbage man but he wanted me to bring him trash or something...",
            "I can't reach the trash cans however, so...",
            "...it would be real nice if you could get that <color=#FF2F2F>pocket watch</color> for me.",
            "Do we have an agreement?",
            "...",
            "Excellent!",
            "Meet me back here then..."
        });
        progressionStates = ProgressionStates.Encounter1;
    }
    /// <summary>
    /// Follows the same pattern as Encounter1; Interact persists the watch flag right after this
    /// returns.
    /// </summary>
    public void Encounter2()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        Manager.GetInstance<DialogueManager>().Talk(this, new string[]
        {
            "You found the watch!",
            "I thought I'd never see this thing again.",
            "Too bad I'll have to part ways with it again shortly...",
            "Anyway, thank you a bunch!",
            "Meet me again in the bathhouse if you happen to stop by."
        });
        progressionStates = ProgressionStates.Encounter2;
    }
}
