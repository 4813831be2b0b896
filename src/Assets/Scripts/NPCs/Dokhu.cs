/*
 * An NPC whose prompt text, availability and dialogue depend on a ProgressionStates value combined
 * with flags stored on ProgressionManager. Interacting in a waiting state starts a conversation
 * and moves to an encounter state. When the conversation ends, Advance moves the state forward;
 * when it is cancelled, OnCancelDialoge moves it back. PlayerExitAttic moves the state to Waiting3
 * from outside. Handing over the crown or Gregory writes flags and saves them. On start, the NPC
 * destroys itself if Gregory was already delivered, and shows the crown instead of the hat if the
 * crown was given.
 */
using UnityEngine;

public class Dokhu : NPC
{
    /// <summary>
    /// Waiting states accept interaction and encounter states mark an open conversation. Waiting2
    /// is reached only through Advance from Encounter1. Waiting3 is reached through PlayerExitAttic
    /// or by cancelling Encounter2.
    /// </summary>
    public enum ProgressionStates
    {
        Waiting1,
        Encounter1,
        Waiting2,
        Waiting3,
        Encounter2
    }

    public ProgressionStates progressionStates;
    public AudioClip talk;
    public GameObject hat;
    public GameObject crown;

    public override string Prompt
    {
        get
        {
            switch (progressionStates)
            {
                default:
                    return "Talk";
                case ProgressionStates.Waiting2:
                    // The crown can be given once the player knows about the birthday, holds the
                    // crown, and Dokhu does not have it yet. CanInteract and NInteract test the
                    // same three flags, so the prompt and the action always agree.
                    if (ProgressionManager.playerKnowsAboutDokhusBirthday && ProgressionManager.crownWasObtained && !ProgressionManager.dokhuHasCrown)
                        return "Give Paper Crown";
                    return "Talk";
                case ProgressionStates.Waiting3:
                    // The crown comes before the teddy bear. A player holding both sees "Give
                    // Paper Crown", and NInteract also hands over the crown first.
                    if (ProgressionManager.playerKnowsAboutDokhusBirthday && ProgressionManager.crownWasObtained && !ProgressionManager.dokhuHasCrown)
                        return "Give Paper Crown";
                    if (player.HasItem(GeneralPickup.PickupType.Gregory))
                        return "Give Teddy Bear";
                    return "Talk";
            }
        }
    }

    /// <summary>
    /// Encounter states return false, so a conversation that is running cannot be restarted. In
    /// Waiting2 the NPC can be used only when the crown can be given.
    /// </summary>
    public override bool CanInteract
    {
        get
        {
            switch (progressionStates)
            {
                default:
                    return false;
                case ProgressionStates.Waiting1:
                    return true;
                case ProgressionStates.Waiting2:
                    return ProgressionManager.playerKnowsAboutDokhusBirthday && ProgressionManager.crownWasObtained && !ProgressionManager.dokhuHasCrown;
                case ProgressionStates.Waiting3:
                    return true;
            }
        }
    }

    protected override void NStart()
    {
        // Unity defers Destroy to the end of the frame, so the crown check below still runs on
        // this frame.
        if (ProgressionManager.dokhuHasGregory)
            Destroy(this.gameObject);
        if (ProgressionManager.dokhuHasCrown)
        {
            hat.SetActive(false);
            crown.SetActive(true);
        }
    }

    protected override void NInteract()
    {
        switch (progressionStates)
        {
            // Encounter states end up here; CanInteract already returns false for them.
            default: return;
            case ProgressionStates.Waiting1:
                Encounter1();
                break;
            case ProgressionStates.Waiting2:
                if (ProgressionManager.playerKnowsAboutDokhusBirthday && ProgressionManager.crownWasObtained && !ProgressionManager.dokhuHasCrown)
                    CrownEncounter();
                break;
            case ProgressionStates.Waiting3: // when returning
                if (ProgressionManager.playerKnowsAboutDokhusBirthday && ProgressionManager.crownWasObtained && !ProgressionManager.dokhuHasCrown)
                    CrownEncounter();
                else
                    Encounter2();
                break;
        }
    }

    /// <summary>
    /// Only Encounter1 moves forward. A finished Encounter2 stays in Encounter2, and from then on
    /// CanInteract returns false. CrownEncounter does not change the state at all.
    /// </summary>
    public override void Advance()
    {
        cb.Stop();
        switch (progressionStates)
        {
            case ProgressionStates.Encounter1:
                progressionStates = ProgressionStates.Waiting2;
                break;
        }
    }

    /// <summary>
    /// Cancelling goes back to the matching waiting state, so the same conversation can be started
    /// again.
    /// </summary>
    public override void OnCancelDialoge()
    {
        cb.Stop();
        switch (progressionStates)
        {
            case ProgressionStates.Encounter1:
                progressionStates = ProgressionStates.Waiting1;
                break;
            case ProgressionStates.Encounter2:
                progressionStates = ProgressionStates.Waiting3;
                break;
        }
    }

    public void Encounter1()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(this,
        "...",
        "Huh?",
        "Oh, please pardon me.",
        "I must've dozed off.",
        "What I'm up to?",
        "Oh, I was looking for <color=#FF2F2F>Gregory</color>, you see?",
        "I was talking to the trash guy outside and he wasn't able to find him",
        "so I thought he might be here.",
        "...",
        "But alas he wasn't.",
        "I don't know what to do anymore.",
        "Say, if you find him, could you bring him to me?",
        "I'd be forever in your debt!"
        );
        // This marks the conversation as open, so that Advance can later move it on to Waiting2.
        progressionStates = ProgressionStates.Encounter1;
        animator.CrossFadeInFixedTime("GetUp", 0.2f);
    }

    public void PlayerExitAttic()
    {
        animator.CrossFadeInFixedTime("Sit", 0.2f);
        // The state is set whatever it was before, including an open encounter.
        progressionStates = ProgressionStates.Waiting3;
    }

    public void Encounter2()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        if (player.HasItem(GeneralPickup.PickupType.Gregory))
        {
            Manager.GetInstance<DialogueManager>().Talk(this,
                "...",
                "Gregory!",
                "I can't believe you found him!",
                "He actually was in the attic?",
                "Oh no... Hauser will not be happy about you taking things from him!",
                "You should get out of here as quickly as possible!",
                "But I will not forget what you did for me!",
                "Until we meet again..."
                );
            // Once saved, this flag makes NStart destroy this NPC on the next load.
            // Dokhu_Library.NStart keeps its own object only when this flag is set.
            ProgressionManager.dokhuHasGregory = true;
            ProgressionManager.Save();
        }
        else {
            Manager.GetInstance<DialogueManager>().Talk(this,
                "...",
                "Oh, hey.",
                "Were you able to find Gregory?",
                "Oh...",
                "That's fine, don't worry.",
                "At least you tried, I suppose..."
                );
        }
        progressionStates = ProgressionStates.Encounter2;
        // GetUp is played only if the base layer is not already in Idle.
        if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            animator.CrossFadeInFixedTime("GetUp", 0.2f);
    }

    public void CrownEncounter()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        hat.SetActive(false);
        crown.SetActive(true);
        // The flag is set before CheckForBirthdays and Save, so both of them see Dokhu as already
        // holding the crown.
        ProgressionManager.dokhuHasCrown = true;
        ProgressionManager.CheckForBirthdays();
        ProgressionManager.Save();
        Manager.GetInstance<DialogueManager>().Talk(this,
                "...",
                "What is this?",
                "Is this for me?",
                "You thought of my birthday!",
                "But how did you know?",
                "Thank you either way!"
                );
        if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            animator.CrossFadeInFixedTime("GetUp", 0.2f);
    } 
}
