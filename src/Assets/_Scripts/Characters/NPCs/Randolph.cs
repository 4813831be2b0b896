/*
 * Randolph runs two state machines in NUpdate every frame. A movement machine handles chasing,
 * catching up, looking around and patrolling. A story machine leads the player from a first
 * meeting to his office and on to one of two overwhelm endings. Advance moves the story forward
 * when the player goes along, and OnCancelDialoge turns a refusal into a chase; catching the
 * player in some steps triggers the liver or the psyche overwhelm. ChasePlayer is the shared entry
 * into a chase, and visionCooldown and currentAnnoyed are used by both machines. NInteract stuns
 * him and shows a keycard, and NextScene picks the scene transition from the overwhelm reached.
 */
using UnityEngine;
public class Randolph : NPC{
    /// <summary>
    /// States is only read by the first switch in NUpdate and ProgressionStates by the second; both
    /// run each frame, so a story step that sets state to Idling ends any chase in the same frame.
    /// </summary>
    public enum States{Idling, Patrolling, LookingAround, Chasing, CatchingUp}
    /// <summary>
    /// Stunned is entered only through NInteract, and none of the methods here move out of it.
    /// </summary>
    public enum ProgressionStates{Waiting1, Encountering1, GoingToOffice1, CatchingUp1, Encountering2, GoingToOffice2, CatchingUp2, InOffice, InOfficeLiver, CatchToRemoveLiver, Overwhelm_Liver, Overwhelm_Psyche, Stunned}
    
    public States state;
    public ProgressionStates progressionStates;

    public Transform officeLocation;
    public GameObject liverSyringe, psycheSyringe;
    public GameObject keycard;
    [Header("Dialogue")]
    public AudioClip talk, annoyed1, annoyed2; AudioClip currentAnnoyed;
    public AudioClip overwhelm, anesthetics, anestheticsDialogue, removeLiver;
    [Header("Theme")]
    public AudioClip hideTheme, chaseTheme, cursedTheme;
    [Header("Transitions")]
    public SceneTransitionObject toPrison, toSickroom;

    /// <summary>
    /// Grace period while chasing: every frame the player is visible resets it, so the chase only
    /// drops to CatchingUp after 2 s without sight.
    /// </summary>
    Timer visionCooldown = new(2f);

    public override string Prompt => "Use Anesthetics";
    /// <summary>
    /// Only the item is checked, not the story step, so a player carrying anesthetics can stun
    /// Randolph at any point.
    /// </summary>
    public override bool CanInteract => player.HasItem(GeneralPickup.PickupType.Anesthetics);

    /// <summary>
    /// Called from the Waiting1 case of NUpdate; Advance then leads to GoingToOffice1, and
    /// OnCancelDialoge leads to the CatchingUp1 chase.
    /// </summary>
    public void Encounter1(){
        // Stop any currently playing audio and play approach line.
        cb.Stop();
        cb.clip = talk; cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(this, "Well, what are you doing here?", "This area is absolutely off limits, especially for the likes of you!", "Oh, is everything alright?", "You look... so pale...", "Yea, sweating like crazy too!", "Tell you what, follow me to my office; I'll see what I can do for you.");
    }
    public void Encounter2(){
        // Stop any currently playing audio and play approach line.
        cb.Stop();
        cb.clip = talk; cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(this, "Please Sir, I don't mean any harm!", "Just follow me to my office, everything will be fine!");
    }
    public void OfficeEncounter(){
        cb.Stop();
        cb.clip = talk; cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(this, "Here we are!", "Don't have a seat please...", "Let's make it quick, you seem quite lost.", "I don't even know you to be frank...", "...I've never seen you on this station.", "...", "...So, there's only one thing I can do for you...");
    }
    public void RemoveLiverEncounter(){
        // Stop any currently playing audio and play appropriate line.
        cb.Stop();
        cb.PlayOneShot(removeLiver);
        Manager.GetInstance<DialogueManager>().Talk(this, "I'm now going to remove your liver!");
    }

    protected override void NStart(){
        // Starts with the milder clip; Advance and OnCancelDialoge set the clip again before each
        // later chase.
        currentAnnoyed = annoyed1;
    }
    protected override void NUpdate(){
        switch (state){
            case States.Chasing:
                // The target is refreshed to the player's position every frame. CatchingUp leaves
                // the last target in place, so Randolph then heads to where the player was last
                // seen.
                GoToLocation(player.transform.position);
                Accelerate(2f); Rotate(false);
                // Example: the player ducks out of sight at t = 10 s. The visible frames up to
                // then kept resetting the 2 s cooldown, so the switch to CatchingUp happens at
                // about t = 12 s, with the cooldown reset for the next chase.
                if (!IsCharacterVisible(player) && visionCooldown.HasTimerRunOut()){
                    state = States.CatchingUp;
                    visionCooldown.Reset();
                }
                else if (IsCharacterVisible(player)) visionCooldown.Reset();
                break;
            case States.CatchingUp:
                Accelerate(2f); Rotate(false);
                // Reaching the last known spot without finding the player starts a 2 to 4 s
                // look-around under the hide theme.
                if (!IsTracking) {
                    animator.CrossFade("Idle", .2f);
                    state = States.LookingAround;
                    stateTimer = new Timer(Random.Range(2f, 4f));
                    Manager.GetInstance<AmbienceManager>().PlayMusic(hideTheme, 1f);
                }
                // The same detection test is used in CatchingUp, LookingAround and Patrolling:
                // direct sight, or a moving player within 10 units whom Randolph can reach.
                if (IsCharacterVisible(player) || (player.IsMoving && GetDistanceToCharacter(player) <= 10f && IsPlayerReachable(player))) ChasePlayer();
                break;
            case States.LookingAround:
                if (stateTimer.HasTimerRunOut()){
                    state = States.Patrolling;
                    // After looking around he walks to a patrol point. Arriving there leads back
                    // to LookingAround in the Patrolling case, so the two states alternate until
                    // he spots the player.
                    GoToLocation(GetPatrolPointInRange().position);
                    animator.CrossFade("Walk", .2f);
                }
                if (IsCharacterVisible(player) || (player.IsMoving && GetDistanceToCharacter(player) <= 10f && IsPlayerReachable(player))) ChasePlayer();
                break;
            case States.Patrolling:
                Accelerate(1f); Rotate(false);
                if (!IsTracking) {
                    animator.CrossFade("Idle", .2f);
                    state = States.LookingAround;
                    stateTimer = new Timer(Random.Range(2f, 4f));
                }
                if (IsCharacterVisible(player) || (player.IsMoving && GetDistanceToCharacter(player) <= 10f && IsPlayerReachable(player))) ChasePlayer();
                break;
        }

        switch (progressionStates){
            case ProgressionStates.Waiting1:
                // 5 units is the trigger distance for every face-to-face step here: the first
                // meeting, the second meeting after a chase, and both overwhelms.
                if (GetDistanceToCharacter(player) <= 5f){
                    Encounter1();
                    progressionStates = ProgressionStates.Encountering1;
                    break;
                }
                break;
            case ProgressionStates.Encountering1:
                // He only turns to face the player; Advance (to the office) or OnCancelDialoge (to
                // a chase) ends this step.
                RotateTowardsPlayer(false);
                break;
            case ProgressionStates.GoingToOffice1:
                Accelerate(1f); Rotate(false);
                // Falling 15 or more units behind on the way counts as a refusal and starts the
                // chase through OnCancelDialoge.
                if (GetDistanceToCharacter(player) >= 15f) OnCancelDialoge();
                // Arrival ends tracking. Setting state to Idling keeps the chase cases inactive
                // while he talks in the office.
                if (!IsTracking) {
                    OfficeEncounter();
                    state = States.Idling;
                    visionCooldown.Reset();
                    Manager.GetInstance<AmbienceManager>().StopMusic();
                    progressionStates = ProgressionStates.InOffice;
                    animator.CrossFade("Idle", .2f);
                }
                break;
            case ProgressionStates.CatchingUp1:
                // Being caught here gives the player a second chance: the chase stops and
                // Encounter2 starts instead of an overwhelm.
                if (GetDistanceToCharacter(player) <= 5f){
                    Encounter2();
                    state = States.Idling;
                    visionCooldown.Reset();
                    Manager.GetInstance<AmbienceManager>().StopMusic();
                    progressionStates = ProgressionStates.Encountering2;
                    animator.CrossFade("Idle", .2f);
                    break;
                }
                break;
            case ProgressionStates.Encountering2:
                RotateTowardsPlayer(false);
                break;
            case ProgressionStates.GoingToOffice2:
                Accelerate(1f); Rotate(false);
                if (GetDistanceToCharacter(player) >= 15f) OnCancelDialoge();
                if (!IsTracking) {
                    OfficeEncounter();
                    state = States.Idling;
                    visionCooldown.Reset();
                    Manager.GetInstance<AmbienceManager>().StopMusic();
                    progressionStates = ProgressionStates.InOffice;
                    animator.CrossFade("Idle", .2f);
                }
                break;
            case ProgressionStates.InOffice: case ProgressionStates.InOfficeLiver:
                RotateTowardsPlayer(false);
                break;

            case ProgressionStates.CatchToRemoveLiver:
                // Being caught here leads straight into the overwhelm. ct is disabled and the
                // liver syringe is shown, and NextScene later takes this step to the sickroom.
                if (GetDistanceToCharacter(player) <= 5f){
                    state = States.Idling;
                    visionCooldown.Reset();
                    ct.enabled = false;
                    progressionStates = ProgressionStates.Overwhelm_Liver;
                    animator.CrossFade("Overwhelm", .1f);
                    player.Overwhelm("Overwhelmed_01");
                    Manager.GetInstance<AmbienceManager>().PlayMusic(cursedTheme, 1f);
                    cb.PlayOneShot(overwhelm, 3);
                    liverSyringe.SetActive(true);
                    break;
                }
                break;
            case ProgressionStates.CatchingUp2:
                // Refusing the second offer ends the same way, but with the psyche syringe, which
                // NextScene sends to the prison.
                if (GetDistanceToCharacter(player) <= 5f){
                    state = States.Idling;
                    visionCooldown.Reset();
                    ct.enabled = false;
                    progressionStates = ProgressionStates.Overwhelm_Psyche;
                    animator.CrossFade("Overwhelm", .1f);
                    player.Overwhelm("Overwhelmed_01");
                    Manager.GetInstance<AmbienceManager>().PlayMusic(cursedTheme, 1f);
                    cb.PlayOneShot(overwhelm, 3);
                    psycheSyringe.SetActive(true);
                    break;
                }
                break;

            case ProgressionStates.Overwhelm_Liver: case ProgressionStates.Overwhelm_Psyche:
                // Randolph is pinned to the player every frame, with his yaw turned opposite to
                // theirs. A player yaw of 30° gives 210°, so the two face each other.
                transform.position = player.transform.position;
                transform.eulerAngles = new Vector3(0f, player.transform.eulerAngles.y + 180f, 0f);
                break;

            case ProgressionStates.Stunned:
                // The 3 s timer from NInteract pins him to the player only while it runs; after
                // that he stays where he was last placed.
                if (!stateTimer.HasTimerRunOut()){
                    transform.position = player.transform.position;
                    transform.eulerAngles = new Vector3(0f, player.transform.eulerAngles.y + 180f, 0f);
                }
                break;
        }
    }
    /// <summary>
    /// ChasePlayer plays currentAnnoyed, so callers that want annoyed2 set it first. Resetting the
    /// cooldown makes every chase last at least 2 s.
    /// </summary>
    public void ChasePlayer(){
        cb.PlayOneShot(currentAnnoyed);
        state = States.Chasing;
        animator.CrossFade("Run", .2f);
        visionCooldown.Reset();
        Manager.GetInstance<AmbienceManager>().PlayMusic(chaseTheme, 1f);
    }
    protected override void NInteract(){
        // Stunned is set first because OverwhelmPlayer checks it; any later overwhelm call then
        // does nothing.
        progressionStates = ProgressionStates.Stunned;
        ct.enabled = false;
        state = States.Idling;
        animator.CrossFade("Anesthetics", .1f);
        cb.Stop();
        cb.PlayOneShot(anesthetics);
        Manager.GetInstance<AmbienceManager>().StopMusic();
        Manager.GetInstance<DialogueManager>().ClearQueue();
        // This sets how long the Stunned case of NUpdate keeps him pinned to the player.
        stateTimer = new Timer(3f);
        player.UseAnesthetics();
        keycard.SetActive(true);
    }
    public void AnestheticsDialogue(){
        cb.PlayOneShot(anestheticsDialogue);
    }
    /// <summary>
    /// Starts the psyche overwhelm directly from any step except Stunned. Unlike the CatchingUp2
    /// path, it checks no distance, moves Randolph onto the player and turns the player 180°
    /// through Teleport. It also plays annoyed1 on top of the overwhelm clip.
    /// </summary>
    public void OverwhelmPlayer(){
        if (progressionStates != ProgressionStates.Stunned){
            state = States.Idling;
            cb.PlayOneShot(annoyed1);
            visionCooldown.Reset();
            ct.enabled = false;
            transform.position = player.transform.position;
            player.Teleport(player.transform.position, player.transform.eulerAngles.y + 180f);
            progressionStates = ProgressionStates.Overwhelm_Psyche;
            animator.CrossFade("Overwhelm", .1f);
            player.Overwhelm("Overwhelmed_01");
            Manager.GetInstance<AmbienceManager>().PlayMusic(cursedTheme, 1f);
            cb.PlayOneShot(overwhelm, 3);
            psycheSyringe.SetActive(true);
        }
    }
    /// <summary>
    /// Each call moves the story exactly one step from one of the four talking steps; every other
    /// step ignores it.
    /// </summary>
    public override void Advance(){
        switch (progressionStates){
            case ProgressionStates.Encountering1:
                cb.Stop();
                progressionStates = ProgressionStates.GoingToOffice1;
                GoToLocation(officeLocation.position);
                animator.CrossFade("Walk", .2f);
                break;
            case ProgressionStates.Encountering2:
                cb.Stop();
                progressionStates = ProgressionStates.GoingToOffice2;
                GoToLocation(officeLocation.position);
                animator.CrossFade("Walk", .2f);
                break;
            case ProgressionStates.InOffice:
                cb.Stop();
                progressionStates = ProgressionStates.InOfficeLiver;
                RemoveLiverEncounter();
                break;
            // The second Advance in the office ends the talk: the clip resets to annoyed1 and the
            // chase to remove the liver begins.
            case ProgressionStates.InOfficeLiver:
                progressionStates = ProgressionStates.CatchToRemoveLiver;
                currentAnnoyed = annoyed1;
                ChasePlayer();
                break;
        }
    }
    /// <summary>
    /// A refusal at the first meeting leads to CatchingUp1, which gives a second offer. A refusal
    /// at the second meeting leads to CatchingUp2, which ends in the psyche overwhelm. A refusal in
    /// the office leads to the liver chase.
    /// </summary>
    public override void OnCancelDialoge(){
        switch (progressionStates){
            case ProgressionStates.Encountering1: case ProgressionStates.GoingToOffice1:
                cb.Stop();
                ChasePlayer();
                progressionStates = ProgressionStates.CatchingUp1;
                break;
            case ProgressionStates.Encountering2: case ProgressionStates.GoingToOffice2:
                cb.Stop();
                currentAnnoyed = annoyed2;
                ChasePlayer();
                progressionStates = ProgressionStates.CatchingUp2;
                break;
            case ProgressionStates.InOffice: case ProgressionStates.InOfficeLiver:
                cb.Stop();
                currentAnnoyed = annoyed2;
                ChasePlayer();
                progressionStates = ProgressionStates.CatchToRemoveLiver;
                break;
        }
    }
    /// <summary>
    /// Only the two overwhelm steps change the scene, and each calls SetPreviousScene before
    /// Transition.
    /// </summary>
    public override void NextScene(){
        switch (progressionStates){
            case ProgressionStates.Overwhelm_Liver:
                MapManager.SetPreviousScene();
                MapManager.Transition(toSickroom, 0.5f);
                break;
            case ProgressionStates.Overwhelm_Psyche:
                MapManager.SetPreviousScene();
                MapManager.Transition(toPrison, 0.5f);
                break;
        }
    }
    protected override void COnTriggerEnter(Collider col){
        // Opens any closed, unlocked object tagged "Door" that his trigger touches, using his own
        // position.
        if (col.gameObject.tag == "Door" && col.TryGetComponent(out Door door) && !door.locked && !door.IsOpen) door.UseDoor(transform.position);
    }
}
