/*
 * Runs a trash collector NPC as a state machine held in progressionStates. Player interaction
 * (NInteract), dialogue advance (Advance) and dialogue cancel (OnCancelDialoge) move him from
 * waiting states into talking states, and NUpdate handles the walking and turning for the current
 * state. The trash he wants is picked at start and compared with receivedTrash, which the
 * PlayerTook* methods set before Encounter2 runs. Glass sends him back to waiting for trash. Any
 * other trash takes him to the ladder. Whether the two values match decides whether he later
 * leaves to feast and is destroyed, or ends up dead with that fact saved.
 */
using DevConsole;
using UnityEngine;

// This is the trash collector that needs you to fetch something for him in exchange for access to the storage area
public class TrashCollector_Courtyard : NPC
{
    /// <summary>
    /// The Waiting states are the ones where CanInteract can allow interaction. Encounter1,
    /// TellingPrice and Encounter2 are dialogue states that end through Advance or OnCancelDialoge.
    /// </summary>
    public enum ProgressionStates
    {
        Waiting1,
        Encounter1,
        Waiting2,
        TellingPrice,
        OfferingKey,
        Waiting3,
        Encounter2,
        GoingToScaffolding,
        ChitChat,
        Waiting4,
        Encounter3,
        Dead,

        GoingToFeast,
        Feasting,
    }
    public ProgressionStates progressionStates;
    public AudioClipCollectionObject breatheSFX;

    /// <summary>
    /// NStart only ever picks Bio or Plastic for wantedTrash, so Glass can only appear in
    /// receivedTrash and can never match.
    /// </summary>
    public enum WantedTrash
    {
        Bio,
        Plastic,
        Glass,
    }
    public WantedTrash wantedTrash;
    public WantedTrash receivedTrash;

    public GameObject keyInHand;
    public Transform feastingLocation;
    public Transform ladderLocation;
    public Transform deathLocation;
    public AudioSource deathSFX;
    public GameObject chitChatTrigger1;
    public SmoothTeleportTrigger ladderTrigger;

    [Header("Dialoge")]
    public AudioClip talk;
    public AudioClip thankSFX;
    public AudioClip feastSFX;
    public AudioClip eatGlassSFX;
    public ParticleSystem eatGlassVFX;

    public AudioSource feastingSource;

    // Adds a prompt for when the player gets in range relating to the current progression state
    public override string Prompt
    {
        get
        {
            // Any state without a case, including Waiting1, shows "Talk".
            switch (progressionStates)
            {
                case ProgressionStates.Waiting2:
                    return "Ask Price";
                case ProgressionStates.Waiting3:
                    return "Give Trash";
                case ProgressionStates.Waiting4:
                    return "Climb Up";
                default:
                    return "Talk";
            }
        }
    }
    
    // Return the npc's interactability based on if the player has the neccessary stuff
    public override bool CanInteract
    {
        get
        {
            switch (progressionStates)
            {
                case ProgressionStates.Waiting1:
                case ProgressionStates.Waiting2:
                    return true;
                case ProgressionStates.Waiting3:
                    // Only the presence of trash is checked here, not its kind, so glass gets
                    // through to the glass branch in Encounter2.
                    return player.HasItem(GeneralPickup.PickupType.Trash);
                case ProgressionStates.Waiting4:
                    return true;
                default:
                    return false;
            }
        }
    }
    
    // Determine what to do when the player interacts with him
    protected override void NInteract()
    {
        // States without a case do nothing here; CanInteract already returns false for all of
        // them.
        switch (progressionStates)
        {
            case ProgressionStates.Waiting1:
                Encounter1();
                break;
            case ProgressionStates.Waiting2:
                TellPrice();
                break;
            case ProgressionStates.Waiting3:
                Encounter2();
                break;
            case ProgressionStates.Waiting4:
                // In Waiting4 the NPC forwards the interaction to the ladder trigger, so the
                // player can start the climb through him.
                ladderTrigger.Interact();
                break;
        }
    }

    // Start the npc
    protected override void NStart()
    {
        // If the player already has meds, do not initialize this trash collector
        if (ProgressionManager.playerHasMeds1)
            Destroy(gameObject);
        
        // Randomize the wanted trash type
        wantedTrash = Random.Range(0,2) == 0 ? WantedTrash.Bio : WantedTrash.Plastic;
        
        // Make him start eating
        animator.CrossFadeInFixedTime("Eat", 0);
    }
    
    // Make the NPC sim gravity and, more importantly, take care of the progression code
    protected override void NUpdate()
    {
        // Gravity is applied every frame whatever the state, including Dead.
        SimulateGravity();
        
        // Do nothing when not progressing
        switch (progressionStates)
        {
            // These are dialogue or idle waits, so there is no movement or turning.
            case ProgressionStates.Encounter1:
            case ProgressionStates.Waiting2:
            case ProgressionStates.Waiting3:
            case ProgressionStates.Encounter2:
            case ProgressionStates.Encounter3:
            case ProgressionStates.Dead:
                break;
            case ProgressionStates.TellingPrice:
                RotateTowardsPlayer();
                break;
            case ProgressionStates.OfferingKey:
                RotateTowardsPlayer();
                break;
            // Do this when ordered to go to the scaffolding chit chat spot
            case ProgressionStates.GoingToScaffolding:
            case ProgressionStates.ChitChat:
                Rotate();
                Accelerate(1);
                // Stop tracking when the destination is reached
                if (!IsTracking)
                {
                    // The same steps as WarpToLadder: he is placed at the ladder in the ladder
                    // pose and his talking audio is cut.
                    progressionStates = ProgressionStates.Waiting4;
                    animator.CrossFadeInFixedTime("Ladder", 0.2f);
                    Teleport(ladderLocation.position);
                    cb.Stop();
                }
                break;
            case ProgressionStates.Waiting4:
                // Keeps him facing along the ladder's forward direction while he waits for the
                // player.
                Rotate(ladderLocation.forward);
                break;
            // Do this when ordered to go to the feast
            case ProgressionStates.GoingToFeast:
                // There is no arrival check for this state, so he stays in GoingToFeast after
                // reaching the feasting spot.
                Rotate();
                Accelerate(1);
                break;
        }
    }
    
    /// <summary>
    /// Reached from NInteract in Waiting1. Advance moves on to Waiting2, while cancelling returns
    /// to Waiting1, so the same dialogue can be replayed.
    /// </summary>
    public void Encounter1()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        
        // Useful informations #1
        Manager.GetInstance<DialogueManager>().Talk(this,
                                 "Oh, it's you again.",
                                 "...",
                                 "Don't mind me, I'm just having a good meal right now.",
                                 "How about you?",
                                 "You're looking for medicine?",
                                 "My, what a coincidence!",
                                 "They are doing some construction work on the storage area right now,",
                                 "and it's really easy to get in via the scaffolding -",
                                 "if you can actually reach said scaffolding that is.",
                                 "I might be able to help you out though...",
                                 "For a price, of course."
            );
        progressionStates = ProgressionStates.Encounter1;
    }

    /// <summary>
    /// Reached from NInteract in Waiting2. It stops the eating animation and feasting audio, then
    /// words the request according to wantedTrash. Advance then shows the key, while cancelling
    /// returns to Waiting2 so the player can ask again.
    /// </summary>
    public void TellPrice()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        
        animator.CrossFadeInFixedTime("Idle", 0.2f);
        feastingSource.Stop();
        
        // Useful informations #2
        if (wantedTrash == WantedTrash.Bio)
        {
            Manager.GetInstance<DialogueManager>().Talk(this,
                                     "He, I knew you couldn't resist.",
                                     "So, apparently they're dumping some <color=#FF2F2F>tasty looking organic substance</color> around here lately.",
                                     "Dunno what it is but I'm highly interested.",
                                     "Get me some of that and we'll be on our way.",
                                     "Oh, and you'll need this key to open those green doors -",
                                     "That's where they keep the good stuff..."
                );
        }
        else if (wantedTrash == WantedTrash.Plastic)
        {
            Manager.GetInstance<DialogueManager>().Talk(this,
                                     "He, I knew you couldn't resist.",
                                     "So, apparently they're dumping some <color=#FF2F2F>super crinkly packaging</color> around here lately.",
                                     "Not exactly nutritious - but sometimes you gotta appreciate a treat like that.",
                                     "Get me some of that and we'll be on our way.",
                                     "Oh, and you'll need this key to open those green doors -",
                                     "That's where they keep the good stuff..."
                );
        }
        
        // Advance turns TellingPrice into OfferingKey and shows keyInHand.
        progressionStates = ProgressionStates.TellingPrice;
    }

    /// <summary>
    /// Neither Advance nor NUpdate leaves OfferingKey; this public method moves him to Waiting3,
    /// where CanInteract starts requiring trash.
    /// </summary>
    public void WaitForTrash()
    {
        animator.CrossFadeInFixedTime("Idle", 0.2f);
        progressionStates = ProgressionStates.Waiting3;
    }

    // Give the player ladder access
    public void Encounter2()
    {
        // Reached from NInteract in Waiting3. The outcome depends on receivedTrash as set by the
        // last PlayerTook* call: a match, glass, or the other edible kind.
        cb.Stop();
        animator.CrossFadeInFixedTime("Thank", 0.2f);
        
        // A match is the only case that later leads to feasting in PlayerHasClimbedUp and to
        // destruction in PlayerHasPickedUpMeds.
        if (wantedTrash == receivedTrash)
        {
            cb.PlayOneShot(thankSFX);
            npcName = "Satisfied Trash Collector";
            Manager.GetInstance<DialogueManager>().Talk(this,
                "Oh yea, this is it!",
                "...",
                "Scrumptious, absolutely fantastic!",
                "Alright, let's go, right this way."
            );
        } 
        else if (receivedTrash == WantedTrash.Glass)
        {
            // VFX
            cb.PlayOneShot(eatGlassSFX);
            // Glass is the only outcome that plays the particle effect, on top of its own sound.
            eatGlassVFX.Play();
            
            npcName = "Dissatisfied Trash Collector";
            Manager.GetInstance<DialogueManager>().Talk(this,
                "That... is straight up glass?!",
                "Bet you didn't expect me to eat that, did you?",
                "A bit crunchy - love the slicy aftertaste!",
                "Unfortunately this is not at all what I requested.",
                "Try again, mate."
            );
            // Called on every glass delivery, not only the first.
            ProgressionManager.UnlockAchievement("CRUNCHY_WITH_A_SLICY_AFTERTASTE");
        }
        else // ... when received Bio or Plastic if we don't receive the right one
        {
            // The wrong but edible kind is still accepted and leads on to the scaffolding. Because
            // it does not match, the later branches in PlayerHasClimbedUp and
            // PlayerHasPickedUpMeds take the non-feast path, ending with him dead.
            cb.PlayOneShot(thankSFX);
            npcName = "Mildly dissatisfied Trash Collector";
            Manager.GetInstance<DialogueManager>().Talk(this,
                "Hm, not quite what I requested, but I appreciate the effort.",
                "...",
                "Pretty good nonetheless.",
                "Alright, let's go, right this way."
            );
        }
        // Both Advance and OnCancelDialoge handle Encounter2 by calling GoToScaffolding, so
        // skipping this dialogue does not stall progress.
        progressionStates = ProgressionStates.Encounter2;
    }

    public void Thank()
    {
    }

    /// <summary>
    /// Glass sends him back to Waiting3 and discards the player's trash, so the player has to fetch
    /// another item. receivedTrash stays Glass until a PlayerTook* call replaces it.
    /// </summary>
    private void GoToScaffolding()
    {
        // Remove trash, cause this guy rejects glass trash
        if (receivedTrash == WantedTrash.Glass)
        {
            progressionStates = ProgressionStates.Waiting3;
            player.Discard(GeneralPickup.PickupType.Trash);
        }
        else
        {
            // Drops the mood-specific name set in Encounter2.
            npcName = "Trash Collector";
            progressionStates = ProgressionStates.GoingToScaffolding;
            // GoToLocation starts tracking; NUpdate watches IsTracking to notice the arrival.
            GoToLocation(ladderLocation.position);
            animator.CrossFadeInFixedTime("Walk", 0.2f);
            
            // Point the player towards the chit chat spot
            chitChatTrigger1.SetActive(true);
        }
    }
    
    // Convenient cheat: Go straight to the ladder
    [Binding("GoToScaffolding")]
    public void GoToScaffoldingImmediately()
    {
        // Console binding that starts the walk without dialogue or a trash check. receivedTrash is
        // left as it is, so the later match checks compare whatever value it already holds.
        npcName = "Trash Collector";
        feastingSource.Stop();
        progressionStates = ProgressionStates.GoingToScaffolding;
        GoToLocation(ladderLocation.position);
        animator.CrossFadeInFixedTime("Walk", 0.2f);
            
        // Point the player towards the chit chat spot
        chitChatTrigger1.SetActive(true);
    }
    
    /// <summary>
    /// Console binding that repeats the arrival branch of NUpdate. StopTracking is added here
    /// because he never actually arrives.
    /// </summary>
    [Binding("WarpToScaffolding")]
    public void WarpToLadder()
    {
        feastingSource.Stop();
        progressionStates = ProgressionStates.Waiting4;
        animator.CrossFadeInFixedTime("Ladder", 0.2f);
        Teleport(ladderLocation.position);
        cb.Stop();
        StopTracking();
    }
    /// <summary>
    /// Puts him in ChitChat, which keeps him walking in NUpdate. The persistent dialogue can run
    /// while he moves, and Advance later puts him back into GoingToScaffolding.
    /// </summary>
    public void ChitChat1()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        // Chitchat #1
        Manager.GetInstance<DialogueManager>().Talk(this,
                                        "How have you been, anyway?",
                                        "Have you met Chef Sauer yet?", 
                            "Do you understand why I prefer not eating his so-called \"soup\" now?"
            );
        Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
        progressionStates = ProgressionStates.ChitChat;
    }
    
    /// <summary>
    /// Same pattern as ChitChat1: talk while walking, then Advance returns him to
    /// GoingToScaffolding.
    /// </summary>
    public void ChitChat2()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        
        Manager.GetInstance<DialogueManager>().Talk(this,
                                     "You know, I've been hearing very strange noises around here lately.",
            "Like distorted screaming and weeping.",
            "Sounds absolutely horrible.",
            "Have you heard those too?",
            "Hm... maybe I'm just going mad after all...",
            "Wouldn't surpise me at this point."
        );
        Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
        progressionStates = ProgressionStates.ChitChat;
    }

    /// <summary>
    /// Each setter overwrites receivedTrash, so whichever is called last before Encounter2 decides
    /// the outcome.
    /// </summary>
    public void PlayerTookBioTrash()
    {
        receivedTrash = WantedTrash.Bio;
    }

    public void PlayerTookPlasticTrash()
    {
        receivedTrash = WantedTrash.Plastic;
    }

    public void PlayerTookGlassTrash()
    {
        receivedTrash = WantedTrash.Glass;
    }

    /// <summary>
    /// With a match he walks off to feast. Otherwise he stays idle at the ladder, which leaves him
    /// in Waiting4.
    /// </summary>
    public void PlayerHasClimbedUp()
    {
        if (wantedTrash == receivedTrash)
        {
            Manager.GetInstance<DialogueManager>().Talk(this, "Good luck!", "See you around.");
            GoToLocation(feastingLocation.position);
            animator.CrossFadeInFixedTime("Walk", 0.2f);
            progressionStates = ProgressionStates.GoingToFeast;
        }
        else
        {
            animator.CrossFadeInFixedTime("Idle", 0.2f);
            Manager.GetInstance<DialogueManager>().Talk(this, "Good luck!");
        }
        // Called in both branches so the farewell stays visible.
        Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
    }

    /// <summary>
    /// A match means he has already gone to feast and is simply removed. Otherwise he is moved to
    /// deathLocation, with its yaw, and put in the Dead pose.
    /// </summary>
    public void PlayerHasPickedUpMeds()
    {
        // We do not really care - he has no purpose anymore - destroy him
        if (wantedTrash == receivedTrash)
            Destroy(gameObject);
        else // We're so desperate that we left the trash collector for dead >_<
        {
            Teleport(deathLocation.position, deathLocation.eulerAngles.y);
            animator.CrossFadeInFixedTime("Dead", 0.2f);
            deathSFX.Play();
            
            progressionStates = ProgressionStates.Dead;
            // The flag is written and then saved right away, so the death persists in the saved
            // progression.
            ProgressionManager.trashCollectorAlive = false;
            ProgressionManager.Save();
        }
    }
    
    // Advance in the dialoge, based on what his current progression is
    public override void Advance()
    {
        // States without a case ignore Advance, including OfferingKey, which is left only through
        // WaitForTrash.
        switch (progressionStates)
        {
            case ProgressionStates.Encounter1:
                cb.Stop();
                progressionStates = ProgressionStates.Waiting2; break;
            case ProgressionStates.TellingPrice:
                cb.Stop();
                animator.CrossFadeInFixedTime("Offer", 0.2f);
                progressionStates = ProgressionStates.OfferingKey;
                // Shows the key in his hand. The dialogue in TellPrice tells the player they need
                // it for the green doors.
                keyInHand.SetActive(true);
                break;
            case ProgressionStates.Encounter2:
                cb.Stop();
                animator.CrossFadeInFixedTime("Idle", 0.2f);
                // The glass check in GoToScaffolding decides whether he walks to the ladder or
                // goes back to waiting for trash.
                GoToScaffolding();
                break;
            // Do this when the trash collector is all done with chit chatting to the player
            case ProgressionStates.ChitChat:
            {
                cb.Stop();
                // Movement needs no restart, because NUpdate already runs the same walking code
                // for ChitChat and GoingToScaffolding.
                progressionStates = ProgressionStates.GoingToScaffolding;
                break;
            }
        }
    }

    /// <summary>
    /// Cancelling the first two dialogues rolls back to the matching waiting state, so they can be
    /// triggered again. Cancelling Encounter2 still moves on, like Advance does. Talking audio is
    /// stopped whatever the state.
    /// </summary>
    public override void OnCancelDialoge()
    {
        cb.Stop();
        switch (progressionStates)
        {
            case ProgressionStates.Encounter1:
                progressionStates = ProgressionStates.Waiting1;
                break;
            case ProgressionStates.TellingPrice:
                progressionStates = ProgressionStates.Waiting2;
                break;
            case ProgressionStates.Encounter2:
                GoToScaffolding();
                break;
        }
    }
}
