/*
 * The library version of Dokhu, kept only once Gregory has been delivered. The first conversation
 * ends with Advance renaming the NPC and starting a walk. NUpdate moves the NPC until it is 10
 * units from currentPosition, then teleports it to the pedestal and switches to Waiting2. From
 * Waiting2, each talk either hands over the crown or explains the pedestal slot. Finishing the
 * pedestal talk unlocks the pedestal and saves.
 */
using UnityEngine;

public class Dokhu_Library : NPC
{
    public enum ProgressionStates
    {
        Waiting1,
        Encounter1,
        WalkingAway1,
        Waiting2,
        Encounter2
    }

    public ProgressionStates progressionStates;
    public AudioClip talk;
    public Transform currentPosition;
    public Transform pedestalPosition;
    public GameObject hat;
    public GameObject crown;

    protected override void NStart()
    {
        // This is the opposite test to the one in Dokhu.NStart.
        if (!ProgressionManager.dokhuHasGregory)
            Destroy(this.gameObject);
        animator.CrossFade("Idle", 0.2f);
        if (ProgressionManager.dokhuHasCrown)
        {
            hat.SetActive(false);
            crown.SetActive(true);
        }
    }

    public override string Prompt
    {
        get
        {
            switch (progressionStates)
            {
                default:
                    return "Talk";
                case ProgressionStates.Waiting2:
                    if (ProgressionManager.playerKnowsAboutDokhusBirthday && ProgressionManager.crownWasObtained && !ProgressionManager.dokhuHasCrown)
                        return "Give Paper Crown";
                    return "Talk";
            }
        }
    }

    /// <summary>
    /// Encounter states and WalkingAway1 return false, so the player cannot interact while a
    /// conversation is open or while Dokhu is walking.
    /// </summary>
    public override bool CanInteract
    {
        get {
            switch (progressionStates)
            {
                default:
                    return false;
                case ProgressionStates.Waiting1:
                    return true;
                case ProgressionStates.Waiting2:
                    return true;
            }
        }
    }

    /// <summary>
    /// Waiting2 is the state for every later talk. CrownEncounter leaves the state at Waiting2, so
    /// the next talk after the crown plays Encounter2.
    /// </summary>
    protected override void NInteract()
    {
        switch (progressionStates)
        {
            case ProgressionStates.Waiting1:
                Encounter1();
                break;
            case ProgressionStates.Waiting2:
                if (ProgressionManager.playerKnowsAboutDokhusBirthday && ProgressionManager.crownWasObtained && !ProgressionManager.dokhuHasCrown)
                    CrownEncounter();
                else
                    Encounter2();
                break;
        }
    }

    public override void Advance()
    {
        cb.Stop();
        switch (progressionStates)
        {
            case ProgressionStates.Encounter1:
                progressionStates = ProgressionStates.WalkingAway1;
                // The NPC takes the name "Dokhu" only once the first conversation has finished. A
                // cancelled greeting leaves the name unchanged.
                this.npcName = "Dokhu";
                WalkAway();
                break;
            // Finishing returns to Waiting2, so the pedestal explanation can be repeated. Each
            // time it finishes, pedestalUnlocked is set to true and saved again.
            case ProgressionStates.Encounter2:
                progressionStates = ProgressionStates.Waiting2;
                ProgressionManager.pedestalUnlocked = true;
                ProgressionManager.Save();
                break;
        }
    }

    public override void OnCancelDialoge()
    {
        cb.Stop();
        switch (progressionStates)
        {
            // Cancelling the greeting returns to Waiting1, so the whole greeting plays again on
            // the next interaction.
            case ProgressionStates.Encounter1:
                progressionStates = ProgressionStates.Waiting1;
                break;
            case ProgressionStates.Encounter2:
                progressionStates = ProgressionStates.Waiting2;
                break;
        }
    }

    public void Encounter1()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(this,
        "Good god, how did all this happen?",
        "It was really scary, you know that?",
        "Don't ever do that again!",
        "Well, despite all this, you've made it into the library!",
        "Not many people manage to do this nowadays.",
        "Hauser has moved most of his books up into the attic",
        "and locked this place up.",
        "But seeing that you're here now and you've helped me find Gregory",
        "I thought it would be only fair to help you out however I can.",
        "I'm not leaving these walls though!",
        "Hauser might still be lurking around here..."
        );
        progressionStates = ProgressionStates.Encounter1;
    }

    public void Encounter2()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(this,
            "See that thing over there?",
            "I've seen Hauser slide all kinds of documents in there.",
            "I don't know, probably anything he deemed extra important or something.",
            "Maybe you can find something similar?",
            "If you do, just put them into that slot.",
            "I don't know what will happen but it can't be that bad if Hauser used it himself, right?"
            );
        progressionStates = ProgressionStates.Encounter2;
    }

    public void CrownEncounter()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        hat.SetActive(false);
        crown.SetActive(true);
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
    }

    /// <summary>
    /// This only starts the walk animation; the movement itself happens each frame in NUpdate while
    /// the state is WalkingAway1.
    /// </summary>
    public void WalkAway()
    {
        animator.CrossFade("Walk", 0.2f);
    }

    protected override void NUpdate()
    {
        switch (progressionStates)
        {
            case ProgressionStates.WalkingAway1:
                // Each frame the NPC moves along the right axis of currentPosition, scaled by
                // movementSpeed. The walk ends once the NPC is at least 10 units from
                // currentPosition's position. For example, at 9.8 units it keeps walking, and at
                // 10.1 units it turns to Idle and is teleported to the pedestal, facing along the
                // pedestal's yaw.
                Move(currentPosition.right * movementSpeed, false, false);
                Rotate(false);
                if (Vector3.Distance(currentPosition.position, this.transform.position) >= 10f)
                {
                    progressionStates = ProgressionStates.Waiting2;
                    animator.CrossFade("Idle", 0.2f);
                    Teleport(pedestalPosition.position, pedestalPosition.eulerAngles.y);
                }
                break;
        }
    }
}
