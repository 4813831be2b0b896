/*
 * A crawling patient with a fetch quest, driven in NUpdate by a movement state (approach, follow,
 * wait near the player) and a story state. He stops the player, crawls to the toilet, then asks
 * for a glass of water that appears at a random spawn point. He follows the player until NInteract
 * hands the water over, or until he calls the nurse because his timer ran out or the player
 * refused. In every case he crawls back to the toilet and destroys himself. Handing over the water
 * is saved, so a later NStart removes him at once and shows the bell.
 */
using System.Collections;
using UnityEngine;
public class ToiletPatient : NPC {
    public enum States{Idling, ApproachingPlayer, FollowingPlayer, WaitingByPlayer, GoingToToilet,}
    public enum ProgressionStates{Waiting1, GoingToPlayer, Encounter1, GoingToToilet, WaitingByToilet, Encounter2, FollowingPlayer, ThankingPlayer, AttendingBusiness, CallingHeideltraud}
    
    public States state;
    public ProgressionStates progressionStates;

    public Transform toiletLocation;
    public GameObject glassOfWater; public Transform[] waterSpawnpoints;
    public NurseHeideltraut nurse;
    public Door[] areaDoors;
    public AudioSource toiletSFX;

    public GameObject bell;
    [Header("Dialogue")]
    public AudioClip approach, talk, warn, call;

    /// <summary>
    /// The timer has two uses. It is the 60 s limit while he follows the player for water, and
    /// CallHeideltraut then replaces it with a 2 s delay before the nurse is activated.
    /// </summary>
    Timer heideltrautTimer = new(60f);
    /// <summary>
    /// The handle is kept so NInteract can cancel the pending warning.
    /// </summary>
    Coroutine warning;

    public override string Prompt => "Give Glass of Water";
    /// <summary>
    /// Both the story step and the item are required, so the water cannot be handed over before the
    /// errand starts.
    /// </summary>
    public override bool CanInteract => progressionStates == ProgressionStates.FollowingPlayer && player.HasItem(GeneralPickup.PickupType.GlassOfWater);

    public void Encounter1(){
        // Stop any currently playing audio and play approach line.
        cb.Stop();
        cb.clip = talk; cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(this, "Excuse me, I'm in a bit of a pickle.", "The fuckin' shitter is clogged again and I've made a bit of a mess.", "Could you give me a hand?");
    }
    public void Encounter2(){
        // Stop any currently playing audio and play approach line.
        cb.Stop();
        cb.clip = talk; cb.Play();

        Manager.GetInstance<DialogueManager>().Talk(this, "Oh, I just remembered that you probably won't clean this up.", 
            "Although I could really use a glass of water right about now.", "Being stuck on the shitter made me quite thirsty.",
            "Would you mind fetching me one?", "Otherwise I'll have to call Nurse Heideltraut.");
    }
    public void Thank(){
        // Stop any currently playing audio and play approach line.
        cb.Stop();
        cb.clip = talk; cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(this, "Ah, thank you very much!", "Now, if you would excuse me, I've got some important business to attend to...");
    }

    protected override void NStart(){
        glassOfWater.SetActive(false);
        // The saved flag from NInteract means the water was already given, so he is removed and
        // the bell is shown instead of replaying the quest.
        if(ProgressionManager.toiletPatientHasWater) {
            bell.SetActive(true);
            Deactivate();
        }
    }
    protected override void NUpdate(){
        switch (state){
            // The fast approach started by ApproachPlayer runs at animator speed 4 until he is
            // within 5 units, then the speed goes back to 1.
            case States.ApproachingPlayer:
                GoToLocation(player.transform.position);
                Accelerate(4f); Rotate(false);
                if (GetDistanceToCharacter(player) <= 5f){
                    animator.speed = 1f;
                    animator.CrossFade("Idle", .2f);
                    StopTracking();
                    state = States.WaitingByPlayer;
                }
                break;
            case States.FollowingPlayer:
                GoToLocation(player.transform.position);
                Accelerate(1f); Rotate(false);
                // He stops at 5 units and resumes only when the player is 12 or more units away
                // (see WaitingByPlayer). The gap keeps him from switching every frame at a single
                // distance.
                if (GetDistanceToCharacter(player) <= 5f){
                    animator.CrossFade("Idle", .2f);
                    StopTracking();
                    state = States.WaitingByPlayer;
                }
                break;
            case States.WaitingByPlayer:
                if (GetDistanceToCharacter(player) >= 12f){
                    animator.CrossFade("Crawling", .2f);
                    state = States.FollowingPlayer;
                }
                break;
        }

        switch (progressionStates){
            case ProgressionStates.Waiting1:
                // The 6-unit trigger is wider than the 5-unit stop of the approach. After a
                // cancelled first plea, the renewed approach therefore restarts Encounter1 as soon
                // as the player is within 6 units.
                if (GetDistanceToCharacter(player) <= 6f){
                    Encounter1();
                    progressionStates = ProgressionStates.Encounter1;
                }
                break;
            case ProgressionStates.GoingToToilet:
                Rotate(false);
                Accelerate(1f);
                if (!IsTracking){
                    progressionStates = ProgressionStates.WaitingByToilet;
                    animator.CrossFade("Idle", .2f);
                }
                break;
            case ProgressionStates.WaitingByToilet:
                if (GetDistanceToCharacter(player) <= 6f){
                    Encounter2();
                    progressionStates = ProgressionStates.Encounter2;
                }
                break;
            case ProgressionStates.AttendingBusiness:
                Rotate(false);
                Accelerate(4f);
                // Arriving at the toilet ends this character: toiletSFX plays and the object is
                // destroyed.
                if (!IsTracking) {
                    toiletSFX.Play();
                    Destroy(gameObject);
                }
                break;
            case ProgressionStates.FollowingPlayer:
                // If heideltrautTimer runs out before the water is handed over, the nurse call
                // starts.
                if (heideltrautTimer.HasTimerRunOut()) CallHeideltraut();
                break;
            case ProgressionStates.CallingHeideltraud:
                // This is the 2 s timer set in CallHeideltraut. After it, the nurse is activated
                // and he crawls to the toilet at four times the animator speed, ending in the
                // AttendingBusiness case.
                if (heideltrautTimer.HasTimerRunOut()){
                    nurse.Activate();
                    progressionStates = ProgressionStates.AttendingBusiness;
                    GoToLocation(toiletLocation.position);
                    animator.CrossFade("Crawling", .2f);
                    animator.speed = 4f;
                }
                break;
        }
    }
    /// <summary>
    /// Moves one step from each of the three talking steps; other steps ignore it.
    /// </summary>
    public override void Advance(){
        switch (progressionStates){
            case ProgressionStates.Encounter1:
                cb.Stop();
                progressionStates = ProgressionStates.GoingToToilet;
                GoToLocation(toiletLocation.position);
                animator.CrossFade("Crawling", .2f);
                // Idling keeps the movement switch from following the player while the story
                // switch handles the walk to the toilet.
                state = States.Idling;
                break;
            case ProgressionStates.Encounter2:
                cb.Stop();
                progressionStates = ProgressionStates.FollowingPlayer;
                state = States.FollowingPlayer;
                glassOfWater.SetActive(true);
                // Integer Random.Range excludes its upper bound, so the index is 0 to Length - 1.
                // The array needs at least one spawn point.
                glassOfWater.transform.position = waterSpawnpoints[Random.Range(0, waterSpawnpoints.Length)].position;
                // The errand starts here, so the 30 s warning is timed from this call.
                warning = StartCoroutine(Warn());
                break;
            case ProgressionStates.ThankingPlayer:
                cb.Stop();
                progressionStates = ProgressionStates.AttendingBusiness;
                GoToLocation(toiletLocation.position);
                animator.CrossFade("Crawling", .2f);
                animator.speed = 4f;
                break;
        }
    }
    public override void OnCancelDialoge(){
        switch (progressionStates){
            case ProgressionStates.Encounter1:
                cb.Stop();
                // A cancelled first plea goes back to Waiting1 but sends him crawling at the
                // player, so the Waiting1 check starts the plea again.
                state = States.ApproachingPlayer;
                progressionStates = ProgressionStates.Waiting1;
                animator.CrossFade("Crawling", .2f);
                animator.speed = 4f;
                break;
            case ProgressionStates.Encounter2:
                // Refusing the water errand calls the nurse straight away, skipping the follow
                // phase.
                CallHeideltraut();
                break;
            case ProgressionStates.ThankingPlayer:
                cb.Stop();
                progressionStates = ProgressionStates.AttendingBusiness;
                GoToLocation(toiletLocation.position);
                animator.CrossFade("Crawling", .2f);
                animator.speed = 4f;
                break;
        }
    }
    /// <summary>
    /// Plays the warn clip once, 30 s after the errand starts, unless NInteract stops it first.
    /// </summary>
    IEnumerator Warn(){
        yield return new WaitForSeconds(30f);
        cb.PlayOneShot(warn);
    }
    protected override void NInteract(){
        StopCoroutine(warning);
        progressionStates = ProgressionStates.ThankingPlayer;
        state = States.Idling;
        Thank();
        // The flag is saved before the thanks finishes, so later loads remove him even if that
        // talk is cancelled.
        ProgressionManager.toiletPatientHasWater = true;
        ProgressionManager.Save();
        bell.SetActive(true);
    }
    public void ApproachPlayer(){
        state = States.ApproachingPlayer;
        animator.CrossFade("Crawling", .2f);
        animator.speed = 4f;
        Manager.GetInstance<AmbienceManager>().PlayGlobalSFX(approach, 2f);
        foreach(Door door in areaDoors){
            door.Close();
            door.locked = true;
        }
    }
    /// <summary>
    /// Shared by the timeout and the refused errand. The 2 s timer replaces the 60 s one, and the
    /// doors locked by ApproachPlayer are unlocked again.
    /// </summary>
    public void CallHeideltraut(){
        state = States.Idling;
        progressionStates = ProgressionStates.CallingHeideltraud;
        heideltrautTimer = new Timer(2f);
        animator.CrossFade("Idle", .2f);
        cb.Stop();
        cb.PlayOneShot(call);
        foreach(Door door in areaDoors) door.locked = false;
    }
    public void Deactivate(){
        Manager.GetInstance<DialogueManager>().ClearQueue();
        Destroy(gameObject);
    }
    protected override void COnTriggerEnter(Collider col){
        // Opens any closed, unlocked object tagged "Door" that his trigger touches, using his own
        // position.
        if (col.gameObject.tag == "Door" && col.TryGetComponent(out Door door) && !door.locked && !door.IsOpen) door.UseDoor(transform.position);
    }
}
