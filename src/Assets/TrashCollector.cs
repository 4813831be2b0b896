/*
 * Runs a yard NPC as a per-frame state machine with three phases: an intro where it drops in and
 * asks for trash, a patrol loop where it accepts trash, and the outcome of each trade. A trade
 * either digs up a pocket watch for the player or buys a numbered optional story. NInteract,
 * NUpdate, Advance and OnCancelDialoge all branch on progressionStates. NUpdate handles timed and
 * movement-driven changes, while Advance and OnCancelDialoge react to the end or cancellation of a
 * dialogue started by one of the talk methods. Persisted ProgressionManager values pick the
 * starting state and the branch a trade takes.
 */
using UnityEngine;

public class TrashCollector : NPC
{
    /// <summary>
    /// Waiting1 through Encounter1 form the intro, and the Waiting2 pair is the patrol loop.
    /// Thanking is the shared reaction to receiving trash. The rest is either the watch branch
    /// (Encounter2 to Offering) or the story branch (Encounter3).
    /// </summary>
    public enum ProgressionStates
    {
        Waiting1,
        Dropping,
        Idling1,
        Asking1,
        Encounter1,
        Waiting2_Idling,
        Waiting2_Patrolling,
        Thanking,
        Encounter2,
        GoingToTrashpile,
        DigginThroughTrashpile,
        Offering,
        Encounter3
    }
    public ProgressionStates progressionStates;

    public AudioClipCollectionObject breatheSFX;
    public AudioClipCollectionObject askSFX;
    public AudioSource nastySFX;
    public AudioClip hitGroundSFX;
    public ParticleSystem fliesVFX;
    public ParticleSystem fliesBurstVFX;
    public ParticleSystem grimeVFX;
    public AudioClip scare;
    /// <summary>
    /// Dig destinations; one is picked at random each time the watch branch starts.
    /// </summary>
    public Transform[] trashPiles;
    /// <summary>
    /// These stay non-interactable until the patrol loop begins, either through NStart's skip path
    /// or at the end of the first dialogue.
    /// </summary>
    public Trashcan[] trashcans;

    [Header("Dialoge")]
    public AudioClip talk;
    public AudioClip thankSFX;
    public AudioClip feastSFX;
    /// <summary>
    /// Set after a trade on the story branch and never cleared in this class; while it is true,
    /// CanInteract refuses further trash.
    /// </summary>
    public bool hasSaidOptionalDialogue;

    [Header("Dig Ups")]
    public GameObject pocketWatch;

    public override string Prompt
    {
        get
        {
            // The prompt reflects only the state; whether interaction is allowed is decided
            // separately in CanInteract.
            switch (progressionStates)
            {
                case ProgressionStates.Asking1:
                    return "Talk";
                case ProgressionStates.Waiting2_Idling:
                    return "Give Trash";
                case ProgressionStates.Waiting2_Patrolling:
                    return "Give Trash";
            }
            return "Talk";
        }
    }
    public override bool CanInteract
    {
        get
        {
            // Asking1 always allows talking. Both patrol states need trash in the inventory and no
            // story told yet. Every other state, including all dialogue and animation states,
            // refuses input.
            switch (progressionStates)
            {
                case ProgressionStates.Asking1:
                    return true;
                case ProgressionStates.Waiting2_Idling:
                    if (player.HasItem(GeneralPickup.PickupType.Trash) && !hasSaidOptionalDialogue)
                        return true;
                    else
                        return false;
                case ProgressionStates.Waiting2_Patrolling:
                    if (player.HasItem(GeneralPickup.PickupType.Trash) && !hasSaidOptionalDialogue)
                        return true;
                    else
                        return false;
                default:
                    return false;
            }
        }
    }
    protected override void NInteract()
    {
        switch (progressionStates)
        {
            case ProgressionStates.Asking1:
                AskForTrash();
                break;
            // Both patrol states take trash the same way. StopTracking halts any walk in progress,
            // and the 4.5 second timer lets the thank animation play before NUpdate picks the
            // branch.
            case ProgressionStates.Waiting2_Idling:
                progressionStates = ProgressionStates.Thanking;
                animator.CrossFadeInFixedTime("Thank", 0.2f);
                cb.PlayOneShot(askSFX.Get());
                stateTimer = new Timer(4.5f);
                StopTracking();
                break;
            case ProgressionStates.Waiting2_Patrolling:
                progressionStates = ProgressionStates.Thanking;
                animator.CrossFadeInFixedTime("Thank", 0.2f);
                cb.PlayOneShot(askSFX.Get());
                stateTimer = new Timer(4.5f);
                StopTracking();
                break;
        }
    }
    protected override void NStart()
    {
        // Freezes the intro animation until Drop sets the speed back to 1; the skip path below
        // unfreezes it at once.
        animator.speed = 0;
        // && binds tighter than ||, so the intro is skipped when arriving from any named scene
        // other than Sickward, or whenever the watch was already handed over. For example,
        // arriving from "Sickward" without the watch makes both sides false, and progressionStates
        // keeps whatever value it already holds.
        if (MapManager.previousScene != null && MapManager.previousScene != "" && MapManager.previousScene != "Sickward" || ProgressionManager.toiletPatientHasWatch)
        {
            animator.CrossFadeInFixedTime("Idle", 0);
            progressionStates = ProgressionStates.Waiting2_Idling;
            stateTimer = new Timer(1);
            animator.speed = 1;
            // Teleporting, rather than walking, means the loop starts with the NPC already
            // standing at a random patrol point.
            Teleport(patrolPoints[Random.Range(0, patrolPoints.Length)].position);

            foreach (Trashcan trashcan in trashcans)
                trashcan.interactable = true;
        }
    }
    protected override void NUpdate()
    {
        switch (progressionStates)
        {
            // Reached through Idle; after its one-second timer, Ask ends the intro.
            case ProgressionStates.Idling1:
                if (HasStateTimerRunOut())
                {
                    Ask();
                }
                break;
            // While asking or in a dialogue, the NPC keeps turning to face the player every frame.
            case ProgressionStates.Asking1:
                RotateTowardsPlayer();
                break;
            case ProgressionStates.Encounter1:
                RotateTowardsPlayer();
                break;
            case ProgressionStates.Encounter2:
                RotateTowardsPlayer();
                break;
            // Idling and patrolling alternate: after a 1 to 3 second pause, a random patrol point
            // is chosen and the NPC walks there. The chosen point may be the one it just reached.
            case ProgressionStates.Waiting2_Idling:
                if (HasStateTimerRunOut())
                {
                    GoToLocation(patrolPoints[Random.Range(0, patrolPoints.Length)].position);
                    progressionStates = ProgressionStates.Waiting2_Patrolling;
                    animator.CrossFadeInFixedTime("Walk", 0.2f);
                }
                break;
            case ProgressionStates.Waiting2_Patrolling:
                // IsTracking turning false is taken as arrival at the destination set by
                // GoToLocation.
                Accelerate();
                Rotate();
                if (!IsTracking)
                {
                    progressionStates = ProgressionStates.Waiting2_Idling;
                    stateTimer = new Timer(Random.Range(1, 3f));
                    animator.CrossFadeInFixedTime("Idle", 0.2f);
                }
                break;
            case ProgressionStates.Thanking:
                if (HasStateTimerRunOut())
                {
                    // The saved watch flag decides the branch: before the hand-over, a trade digs
                    // up the watch; after it, a trade buys a story.
                    if (ProgressionManager.toiletPatientHasWatch)
                        Encounter3();
                    else
                        Encounter2();
                }
                break;
            case ProgressionStates.GoingToTrashpile:
                Accelerate();
                Rotate();
                if (!IsTracking)
                {
                    // Arrival at the pile starts a fixed five-second eating phase before the
                    // offer.
                    progressionStates = ProgressionStates.DigginThroughTrashpile;
                    stateTimer = new Timer(5);
                    animator.CrossFadeInFixedTime("Eat", 0.2f);
                    cb.PlayOneShot(feastSFX, 1.5f);
                }
                break;
            case ProgressionStates.DigginThroughTrashpile:
                if (HasStateTimerRunOut())
                {
                    progressionStates = ProgressionStates.Offering;
                    animator.CrossFadeInFixedTime("Offer", 0.2f);
                    Offer_PocketWatch();
                }
                break;
            case ProgressionStates.Offering:
                RotateTowardsPlayer();
                // Unity's overloaded == reports a destroyed GameObject as null, so this fires once
                // the offered watch is destroyed, not when it is merely hidden. The leftover offer
                // lines are cleared from the dialogue queue, and the NPC returns to patrolling.
                if (pocketWatch == null)
                {
                    GoToLocation(patrolPoints[Random.Range(0, patrolPoints.Length)].position);
                    progressionStates = ProgressionStates.Waiting2_Patrolling;
                    animator.CrossFadeInFixedTime("Walk", 0.2f);
                    cb.Stop();
                    Manager.GetInstance<DialogueManager>().ClearQueue();
                }
                break;
        }
    }

    public override void Advance()
    {
        // Encounter1 ending starts the patrol loop and unlocks the trash cans, Encounter2 sends
        // the NPC to a random pile, and Encounter3 returns to patrol. Offering only stops the
        // voice; that state holds until the watch is taken or the dialogue is cancelled.
        switch (progressionStates)
        {
            case ProgressionStates.Encounter1:
                progressionStates = ProgressionStates.Waiting2_Idling;
                cb.Stop();
                stateTimer = new Timer(Random.Range(1, 3f));
                foreach (Trashcan trashcan in trashcans)
                    trashcan.interactable = true;
                break;
            case ProgressionStates.Encounter2:
                progressionStates = ProgressionStates.GoingToTrashpile;
                animator.CrossFadeInFixedTime("Walk", 0.2f);
                cb.Stop();
                GoToLocation(trashPiles[Random.Range(0, trashPiles.Length)].position);
                break;
            case ProgressionStates.Offering:
                cb.Stop();
                break;
            case ProgressionStates.Encounter3:
                progressionStates = ProgressionStates.Waiting2_Idling;
                cb.Stop();
                stateTimer = new Timer(Random.Range(1, 3f));
                foreach (Trashcan trashcan in trashcans)
                    trashcan.interactable = true;
                break;
        }
    }
    public override void OnCancelDialoge()
    {
        // Cancelling never refunds trash already discarded in Encounter2 or Encounter3. Only the
        // first dialogue falls back to Asking1 so it can be started again; the others return to
        // the patrol loop.
        switch (progressionStates)
        {
            case ProgressionStates.Encounter1:
                progressionStates = ProgressionStates.Asking1;
                cb.Stop();
                break;
            case ProgressionStates.Encounter2:
                progressionStates = ProgressionStates.Waiting2_Idling;
                cb.Stop();
                break;
            case ProgressionStates.Offering:
                progressionStates = ProgressionStates.Waiting2_Idling;
                cb.Stop();
                // The watch is hidden, not destroyed, so the Offering check in NUpdate does not
                // fire. The saved watch flag is still false, so the next trade digs it up and
                // shows it again.
                pocketWatch.SetActive(false);
                break;
            case ProgressionStates.Encounter3:
                progressionStates = ProgressionStates.Waiting2_Idling;
                cb.Stop();
                break;
        }
    }

    /// <summary>
    /// Does nothing outside Waiting1 and leaves the state unchanged. It only resumes the frozen
    /// intro animation and plays the breathing and global scare sounds.
    /// </summary>
    public void Drop()
    {
        if (progressionStates != ProgressionStates.Waiting1)
            return;
        animator.speed = 1;
        cb.PlayOneShot(breatheSFX.Get());
        Manager.GetInstance<AmbienceManager>().PlayGlobalSFX(scare);
    }

    public void AskForTrash()
    {
        // Each dialogue method restarts the talk clip on cb from the beginning before queuing its
        // lines; Advance and OnCancelDialoge stop it again.
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        Manager.GetInstance<DialogueManager>().Talk(this, new string[]
        {
            "Hnnggghhh",
            "What a curious sight.",
            "You lost, son?",
            "Well, don't despair, there's no better place to get lost than this yard!",
            "So many hidden treasures around here.",
            "I could show you around...",
            "...only for a bit of <color=#FF2F2F>juicy, grimey trash</color> of course!"
        });
        progressionStates = ProgressionStates.Encounter1;
    }
    public void Encounter2()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        Manager.GetInstance<DialogueManager>().Talk(this, new string[]
        {
            "Oh yea, this is the shit!",
            "...",
            "What?",
            "Don't look at me like that!",
            "This is the best food you can get around here.",
            "I wouldn't wanna eat Chef Sauers muck, honestly.",
            "...",
            "Anyway, let's get going and see what we can find!"
        });
        progressionStates = ProgressionStates.Encounter2;
        // The trash is discarded as the dialogue starts, before the player has a chance to cancel
        // it.
        player.Discard(GeneralPickup.PickupType.Trash);
    }
    public void Offer_PocketWatch()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        Manager.GetInstance<DialogueManager>().Talk(this, new string[]
        {
            "Would you look at that!",
            "A golden pocket watch...",
            "Looks like something a patient would keep.",
            "It's a shame they've lost it.",
            "You want it?"
        });
        // Activated after the lines are queued; taking the watch is detected by NUpdate, not here.
        pocketWatch.SetActive(true);
    }
    public void Encounter3()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        // While hasSaidOptionalDialogue is true, this branch only declines: it consumes no trash,
        // leaves the counter alone and saves nothing.
        if (hasSaidOptionalDialogue)
            Manager.GetInstance<DialogueManager>().Talk(this, new string[]
            {
                "Oh, thank you but I'm good for now.",
                "Come back later and I'll tell you some more stories.",
                "And bring me that trash of course."
            });
        else
        {
            // The saved counter picks the next story in order. Cases 0 to 4 each take the trash
            // and advance the counter; for example, a counter of 2 plays the third story, discards
            // the trash and leaves 3 saved. From 5 on, the default line plays, the trash is kept
            // and the counter stops growing.
            switch (ProgressionManager.trashCollectorOptionalDialogue)
            {
                case 0:
                    Manager.GetInstance<DialogueManager>().Talk(this, new string[]
                    {
                        "Back for more, are ya?",
                        "Fine by me as long as you've got that succulent trash!",
                        "You know, before, when I said I'd take anything over Chef Sauer's muck?",
                        "I really meant that.",
                        "I have no idea what's in it but it tastes incredibly bad",
                        "and each time I've ingested it I felt really sick afterwards.",
                        "And the meat...",
                        "I don't know what it is but it's no normal meat I can tell you that much.",
                        "How in the hell is Sauer still allowed to cook anyway?",
                        "I mean he hasn't been this bad for ever.",
                        "But after Erlenmeyer left...",
                        "things changed."
                    });
                    player.Discard(GeneralPickup.PickupType.Trash);
                    ProgressionManager.trashCollectorOptionalDialogue++;
                    break;
                case 1:
                    Manager.GetInstance<DialogueManager>().Talk(this, new string[]
                    {
                        "Ah, delightful!",
                        "Now, what else is there?",
                        "Oh, yea! Friedrich Erlenmeyer.",
                        "He was the late chief doctor.",
                        "Left a couple of months ago after 34 long years of service.",
                        "I quite liked him and I know I'm not the only one.",
                        "Or at least I wasn't the only one. Something's different now.",
                        "I mean, have you seen a single portrait of Erlenmeyer around?",
                        "Or of any former chief doctor for that matter?",
                        "As far as I know it is tradition to hang a painting of each one",
                        "together with a little note of thanks.",
                        "But not anymore apparently..."
                    });
                    player.Discard(GeneralPickup.PickupType.Trash);
                    ProgressionManager.trashCollectorOptionalDialogue++;
                    break;
                case 2:
                    Manager.GetInstance<DialogueManager>().Talk(this, new string[]
                    {
                        "You're back!",
                        "And you brought the stuff I so desire.",
                        "Let's see then...",
                        "Have you been to the bathhouse yet?",
                        "No offence, but you are a little bit dirty.",
                        "But I suppose I'm not in a position to judge others for their hygiene...",
                        "Anyway if you happen to stop by the bathhouse watch out for Wolfram.",
                        "He runs the aqua therapy sessions together with Nurse Astrid.",
                        "He was reemployed after Erlenmeyer left and I honestly do not understand that at all.",
                        "From what I've heard there have been abuse allegations against him.",
                        "He hasn't actually been charged with anything for some reason.",
                        "But he's good at talking, that much I know.",
                        "So he probably talked his way out of it or something.",
                        "But I just know he's a vile individual...",
                        "So yea, keep an eye out."
                    });
                    player.Discard(GeneralPickup.PickupType.Trash);
                    ProgressionManager.trashCollectorOptionalDialogue++;
                    break;
                case 3:
                    Manager.GetInstance<DialogueManager>().Talk(this, new string[]
                    {
                        "Mmmhhhmmmm...",
                        "Visited the library yet?",
                        "Yea I don't recommend it.",
                        "It's Dr. Hauser's space and you really don't wanna mess with him.",
                        "I mean he's smart and all and has made some great medical discoveries -",
                        "Doesn't change the fact that he's a condescending asshole.",
                        "Just don't talk to him if you can avoid it.",
                        "Oh and there's also this thing how he doesn't like being stolen from -",
                        "understandably so, of course -",
                        "but literally anything he finds around this area which looks like someone's lost it",
                        "he kinda... claims. And don't you dare take it back...",
                        "Hm, yet another vile individual I suppose..."
                    });
                    player.Discard(GeneralPickup.PickupType.Trash);
                    ProgressionManager.trashCollectorOptionalDialogue++;
                    break;
                case 4:
                    Manager.GetInstance<DialogueManager>().Talk(this, new string[]
                    {
                        "Oh yea, this is good!",
                        "...",
                        "You know what I think about sometimes?",
                        "Like especially now that it's so apparent.",
                        "What happens to people like Wolfram, Hauser and the like?",
                        "Those vile individuals I've been talking about.",
                        "They must destroy themselves on a psychological level right?",
                        "Even if they don't notice it right away it becomes obvious to others and eventually themselves.",
                        "But how far does this go?",
                        "For example, could this change their physical appearance as well?",
                        "Like their inner evil gets turned to the outside for everyone to see?",
                        "It almost sounds like a punishment you'd find in mythology or something.",
                        "Eh, but I don't know enough about that anyway.",
                        "...",
                        "Oh well, it was but a weird thought I had, just forget about it."
                    });
                    player.Discard(GeneralPickup.PickupType.Trash);
                    ProgressionManager.trashCollectorOptionalDialogue++;
                    break;
                default:
                    Manager.GetInstance<DialogueManager>().Talk(this, new string[]
                    {
                        "Good god, I think I'm fed for the day.",
                        "Thank you for bringing me all those tasty morsels though!"
                    });
                    break;
            }
            // Saving and setting the flag happen before the dialogue ends, so a cancelled story
            // still counts and this instance accepts no further trash.
            ProgressionManager.Save();
            hasSaidOptionalDialogue = true;
        }
        progressionStates = ProgressionStates.Encounter3;
    }

    /// <summary>
    /// Starts the intro's idle pause; NUpdate turns Idling1 into Ask after one second.
    /// </summary>
    public void Idle()
    {
        animator.CrossFadeInFixedTime("Idle", 0.2f);
        progressionStates = ProgressionStates.Idling1;
        stateTimer = new Timer(1);
    }
    /// <summary>
    /// Plays the landing sounds and all three particle effects together, without changing any
    /// state.
    /// </summary>
    public void HitGround()
    {
        nastySFX.Play();
        cb.PlayOneShot(askSFX.Get());
        cb.PlayOneShot(hitGroundSFX, 1.5f);
        fliesVFX.Play();
        fliesBurstVFX.Play();
        grimeVFX.Play();
    }
    /// <summary>
    /// Ends the intro with the ask animation, sound and fly burst. It enters Asking1, where
    /// CanInteract allows talking and NInteract starts the first dialogue.
    /// </summary>
    public void Ask()
    {
        cb.PlayOneShot(askSFX.Get());
        fliesBurstVFX.Play();
        animator.CrossFadeInFixedTime("Ask", 0.2f);
        progressionStates = ProgressionStates.Asking1;
        canInteract = true;
    }
    /// <summary>
    /// Plays only a sound; the Thanking state and its timer are set in NInteract.
    /// </summary>
    public void Thank()
    {
        cb.PlayOneShot(thankSFX, 1.5f);
    }
}
