/*
 * An epilogue for the toilet patient that exists only when toiletPatientHasWatch is set. RunAway
 * sends him crawling to the pool; on arrival he is placed on the inflatable and becomes talkable
 * in Waiting2. Talking plays his farewell and saves toiletPatientInPool. IInteractable is
 * implemented explicitly, so its members are reached only through that interface.
 */
using UnityEngine;
public class ToiletPatient_Bathhouse : NPC, IInteractable {
    public enum ProgressionStates{
        Waiting1,
        RunningAway,
        Waiting2,
        Encounter1
    }
    public ProgressionStates progressionStates;
    public Door poolDoor;

    public Transform poolPosition, inflatablePosition;
    [Header("Dialogue")]
    public AudioClip talk;

    string IInteractable.Prompt => "Talk";
    bool IInteractable.CanInteract => progressionStates == ProgressionStates.Waiting2;

    void IInteractable.Interact(){
        Encounter1();
    }

    protected override void NStart(){
        if (!ProgressionManager.toiletPatientHasWatch){
            // The return is needed because Destroy takes effect at the end of the frame; without
            // it poolDoor would still be changed for a patient who is not there.
            Destroy(gameObject);
            return;
        }
        poolDoor.Lock(false);
    }
    protected override void NUpdate(){
        if (progressionStates == ProgressionStates.RunningAway){
            Rotate(false);
            Accelerate(2f);
            // Within 5 units of poolPosition the run ends with a teleport to inflatablePosition,
            // so his final spot does not depend on where the crawl stopped.
            if (Vector3.Distance(transform.position, poolPosition.position) <= 5f){
                animator.CrossFadeInFixedTime("Idle", .2f); animator.speed = 1f;
                StopTracking();
                Teleport(inflatablePosition.position, inflatablePosition.eulerAngles.y);
                progressionStates = ProgressionStates.Waiting2;
                ct.radius = 2f;
            }
        }
    }
    /// <summary>
    /// Advance and OnCancelDialoge both return to Waiting2, so he can be talked to again. Only
    /// Advance unlocks the achievement, and it does so on every call.
    /// </summary>
    public override void Advance(){
        progressionStates = ProgressionStates.Waiting2;
        cb.Stop();
        ProgressionManager.UnlockAchievement("THE_FINAL_DUMP");
    }
    public override void OnCancelDialoge(){
        progressionStates = ProgressionStates.Waiting2;
        cb.Stop();
    }
    public void Encounter1(){
        cb.Stop();
        cb.clip = talk; cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(
            this, "You made it!", "Of course you did, you have a good heart.", "And as a reward I present to you my greatest work yet!", "...", "What do you mean where is it?",
            "You're looking at it right now!", "Eh, I guess you expected something more useful after all you've done for me.",
            "Well, Wolfram is keeping <color=#FF2F2F>another keycard in his private room by the lockers</color>.", "That's helpful, right?",
            "Anyway, thank you for everything!", "I'll just enjoy myself a bit more."
        );
        progressionStates = ProgressionStates.Encounter1;
        // The flag is saved as soon as the farewell starts, whether or not the player finishes it.
        ProgressionManager.toiletPatientInPool = true;
        ProgressionManager.Save();
    }
    public void RunAway(){
        progressionStates = ProgressionStates.RunningAway;
        GoToLocation(poolPosition.position);
        animator.CrossFadeInFixedTime("Crawling", .2f); animator.speed = 2f;
    }
    protected override void COnTriggerEnter(Collider col){
        if (col.gameObject.tag == "Door" && col.TryGetComponent(out Door door) && !door.locked && !door.IsOpen) door.UseDoor(transform.position);
    }
}
