/*
 * Plays three story chapters end to end, the Genius Loci room, the patient hall with the old ward,
 * and the park with the dental facility, by building each scene in code and then driving the
 * player through it. A builder, either a lambda or one of the static scene methods, is handed to
 * Load or Enter; the test then gets its objects back with Find, so it can only rely on what the
 * builder created. Timing rests on two helpers. WalkTo holds W for the start distance divided by
 * movement speed, and Until steps 1/60 s frames until a condition holds or its budget runs out,
 * then asserts it. NewRun followed by Load checks which progression carries into a fresh run.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;
using static GameScenes;
using HP = NurseHelene_Park.ProgressionStates;
using S = NurseSabine.ProgressionStates;

/// <summary>
/// Load, Find, Interact, LookAt, Host and NewRun come from GameTest, and Base, Character, Add and
/// Clip come from the statically imported GameScenes.
/// </summary>
public class NpcGeniusLociToDentalTests : GameTest
{
    [Fact]
    public void J31_GeniusLoci()
    {
        // Declared outside the builder so the lambda can fill them and the test body can use them
        // once Load returns.
        GeniusLoci loci = null;
        PlayerController player = null;
        Load("GeniusLoci", () =>
        {
            player = Base();
            loci = Character<GeniusLoci>("GeniusLoci", Z(60));
            loci.playerLight = Add<Light>("PlayerLight", player.transform);
            loci.wall = new GameObject("Wall");
            loci.ambience = Clip("Ambience");
            // The parenthesised assignment stores the guide on loci and also yields its
            // GameObject. The guide gets its own particle, audio and light components, and its
            // ParticleSystem is what the test later reads to see whether the guide is active.
            GameObject guide = (loci.firstGuide = Add<LoopholeGuide>("Guide")).gameObject;
            guide.transform.position = Z(30);
            guide.AddComponent<ParticleSystem>();
            guide.AddComponent<AudioSource>();
            guide.AddComponent<Light>();
            loci.firstGuide.onNext.AddListener(loci.SayAwaken);
            // Two lines give subtitles at fractions 0 and 0.5 of the clip. The second line, "Come
            // closer.", is expected two seconds after the first.
            loci.awaken = Voice("I see you.", "Come closer.");
            loci.dontLeave = Voice("Don't leave.");
            loci.wrongAnswer = Voice("Wrong.");
            loci.rightAnswer = Voice("Right.");
            loci.entryDoor = Door(Z(-5));
            // Passing true creates these three doors locked; the exit must stay shut until the
            // judgement and the puzzle doors until the Don't-leave sequence.
            loci.exitDoor = Door(Z(50), true);
            loci.puzzleDoor1 = Door(new Vector3(5, 0, 20), true);
            loci.puzzleDoor2 = Door(new Vector3(-5, 0, 20), true);
            JudgementPedestal pedestal = Add<JudgementPedestal>("Pedestal");
            pedestal.transform.position = new Vector3(0, 1, 22);
            pedestal.gameObject.AddComponent<AudioSource>();
            pedestal.gameObject.AddComponent<BoxCollider>();
            pedestal.roller = new GameObject("Roller").transform;
            pedestal.turnSFX = Sfx();
            // Set as the room needs it; the test never reads it again.
            pedestal.passOn2 = true;
            loci.judgementPedestals = new[] { pedestal };
            // The first walk to z=5 passes through this trigger, which starts the entry sequence.
            Trigger(Z(5), loci.PlayerEnter);
            GameplayTrigger answer = Trigger(Z(20), loci.PresentAnswer);
            // Lets the answer trigger fire more than once, so the player can answer again after a
            // wrong answer.
            answer.retriggerable = true;
            loci.answerTrigger = answer.gameObject;
            // Turning the pedestal reactivates the answer trigger, which is how the second, right
            // answer is given.
            pedestal.onTurn.AddListener(() => loci.answerTrigger.SetActive(true));
        });
        DialogueManager dialogue = Find<DialogueManager>();

        // Entering: the light fades, control is taken, then the wall is gone and the guides begin
        WalkTo(player, Z(5));
        // One second in, control is already taken; the next six seconds cover the fade.
        Host.Run(1);
        Assert.False(player.canMove);
        Host.Run(6);
        // Only the blue channel is checked, with a tolerance of .01 so a fade that ends just above
        // zero still passes.
        Assert.InRange(RenderSettings.ambientLight.b, 0f, .01f);
        Assert.False(loci.wall.activeSelf);
        Assert.True(player.canMove);
        // Accepts 1.9 to 2 so that a light still finishing its fade-in passes.
        Assert.InRange(loci.playerLight.intensity, 1.9f, 2f);
        Assert.True(loci.firstGuide.GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal(loci.ambience, Find<AmbienceManager>().ambienceSourceA.clip);

        // Following the guide wakes the Genius Loci: its voice line with subtitles, the entry door locked
        WalkTo(player, Z(12));
        Assert.False(loci.firstGuide.GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal("I see you.", dialogue.textDisplay.text);
        Assert.True(loci.entryDoor.locked);
        // Calling SayDontLeave while the awaken line plays must leave the state at Awaking.
        loci.SayDontLeave();
        Assert.Equal(GeniusLoci.ProgressionStates.Awaking, loci.progressionState);
        Host.Run(2);
        Assert.Equal("Come closer.", dialogue.textDisplay.text);
        // Two pauses of 2.5 s with a second SayDontLeave between them; the puzzle doors are open
        // only after both.
        Host.Run(2.5f);
        loci.SayDontLeave();
        Host.Run(2.5f);
        Assert.True(loci.puzzleDoor1.IsOpen && loci.puzzleDoor2.IsOpen);

        // The judgement: a wrong answer, then the pedestal turned right opens the exit; Skip opens it too
        WalkTo(player, Z(20));
        Assert.Equal("Wrong.", dialogue.textDisplay.text);
        Assert.False(loci.exitDoor.IsOpen);
        // The dev console's Skip opens and unlocks the exit. The door is then shut and locked
        // again, so the pedestal path starts from the same closed state.
        DevConsole.Console.Execute("Skip");
        Assert.True(loci.exitDoor.IsOpen && !loci.exitDoor.locked);
        loci.exitDoor.Close();
        loci.exitDoor.Lock();
        Host.Run(3);
        // Interacting at the pedestal's position turns it; through onTurn the answer trigger comes
        // back and this time gives "Right.".
        Interact(player, new Vector3(0, 1, 22));
        Assert.Equal("Right.", dialogue.textDisplay.text);
        Assert.True(loci.exitDoor.IsOpen);
    }

    [Fact]
    public void J32_PatientHallAndOldWard()
    {
        // The patient hall: Helene rushes between patients, too busy to talk
        Load("PatientHall", PatientHall);
        NurseHelene helene = Find<NurseHelene>();
        PlayerController player = Find<PlayerController>();
        DialogueManager dialogue = Find<DialogueManager>();
        // Two seconds are enough for her busy line to show while she rushes between the two patrol
        // points.
        Host.Run(2);
        Assert.Equal("This is not a good time.", dialogue.textDisplay.text);

        // The clock's bell: she thanks, sits down; walking away from her request cancels it, listening gives the keycard
        DevConsole.Console.Execute("Solve");
        Until(() => helene.progressionStates == NurseHelene.ProgressionStates.Sitting);
        WalkTo(player, Z(10));
        Talk(player, helene);
        Assert.Equal("*Sigh*", dialogue.textDisplay.text);
        // Walking away to z=-5 during her request must leave her Sitting instead of advancing her.
        WalkTo(player, Z(-5));
        Assert.Equal(NurseHelene.ProgressionStates.Sitting, helene.progressionStates);
        WalkTo(player, Z(10));
        Talk(player, helene);
        // The keycard only appears once her talk has run, which can take up to 90 s.
        Until(() => helene.key.activeSelf, 90);
        // Picking up the keycard also calls helene.Encounter2 through the listener set in
        // PatientHall.
        Interact(player, helene.key.transform.position);
        Assert.True(ProgressionManager.HasKeycard(Keycard.KeycardType.Turquoise));
        Until(() => helene.progressionStates == NurseHelene.ProgressionStates.GoingToPatient);

        // The old ward: the iron lung takes the meds, flees, chases the player through the door and realises
        Enter("OldWard", OldWard);
        IronLung lung = Find<IronLung>();
        IronLungArm arm = Find<IronLungArm>();
        player = Find<PlayerController>();
        dialogue = Find<DialogueManager>();
        // Z(2) is the GoToTable trigger, which sends the lung to the table.
        WalkTo(player, Z(2));
        Until(() => lung.progressionStates == IronLung.ProgressionStates.GrabbingMeds);
        // GrabMeds and DoneGrabbing are called directly once the lung is in GrabbingMeds; between
        // them the meds move from table to hand.
        lung.GrabMeds();
        Assert.True(lung.medsInHand.activeSelf && !lung.medsOnTable.activeSelf);
        lung.DoneGrabbing();
        Host.Step();
        Assert.Equal("What... is that?", dialogue.textDisplay.text);
        Until(() => lung.progressionStates == IronLung.ProgressionStates.Waiting2);
        // Walking back through the chase trigger at z=-5 starts the chase and, through its second
        // listener, activates the arm.
        WalkTo(player, Z(-5));
        Assert.True(arm.glassVFX.isPlaying);
        arm.End();
        Until(() => lung.chaseDoor.IsOpen);
        // Unity's bool conversion is false for a destroyed object, so this checks the arm was
        // removed.
        Assert.False(arm);
        Until(() => lung.progressionStates == IronLung.ProgressionStates.Realizing);
        Assert.True(lung.geniusLociDialogueTrigger.activeSelf);
        Until(() => dialogue.textDisplay.text == "I...", 10);
        // Stops 2.5 units short of the lung so that the meds in its hand are in reach.
        WalkTo(player, Z(lung.transform.position.z - 2.5f));
        // Picking up the meds calls ObtainMeds2 through the listener wired in OldWard.
        Interact(player, lung.medsInHand.transform.position);
        Assert.True(ProgressionManager.playerHasMeds2);

        // The meds are had: the iron lung is gone; with both meds Helene leads the player to the park
        NewRun();
        Load("OldWard", OldWard);
        Assert.Null(Find<IronLung>());
        // Adds the first meds, so both are held when the patient hall loads.
        Find<ProgressionManager>().ObtainMeds1();
        Enter("PatientHall", PatientHall);
        helene = Find<NurseHelene>();
        player = Find<PlayerController>();
        Assert.False(helene.officeKeys[0].activeSelf);
        Until(() => helene.progressionStates == NurseHelene.ProgressionStates.Sitting);
        WalkTo(player, Z(10));
        Talk(player, helene);
        Until(() => helene.progressionStates == NurseHelene.ProgressionStates.Waiting1, 60);
        // Walking to her exit point ends in the lore transition, whose next scene comes from
        // helene.toPark.
        WalkTo(player, helene.exit.position);
        Until(() => ActiveScene == "Transition_Lore");
        Assert.Equal("Park", SceneTransition.currentTransition.nextScene);
    }

    [Fact]
    public void J33_ParkAndDentalFacility()
    {
        // The park: Helene walks to her smoking spot and talks three times; walking away keeps the talk for later
        Load("Park", () =>
        {
            Base();
            NurseHelene_Park park = Character<NurseHelene_Park>("Helene", Z(20));
            park.stoppingDistance = 1;
            park.smokingLocation = Point(0, 8);
        });
        NurseHelene_Park helene = Find<NurseHelene_Park>();
        PlayerController player = Find<PlayerController>();
        DialogueManager dialogue = Find<DialogueManager>();
        // She first walks to her smoking spot at (0,0,8); talking before then isn't tested.
        Until(() => helene.progressionStates == HP.Smoking);
        WalkTo(player, Z(6));
        Talk(player, helene);
        Assert.Equal("Jesus, what weather.", dialogue.textDisplay.text);
        Until(() => helene.progressionStates == HP.Smoking);
        // This talk is cut off by walking to z=-10. The loop below expects its line again, so the
        // interrupted talk must not be used up.
        Talk(player, helene);
        WalkTo(player, Z(-10));
        WalkTo(player, Z(6));
        foreach (string line in new[] { "Have you seen that massive, bulky building over there?", "I think that building has truly ruined this park's mood for me." })
        {
            Talk(player, helene);
            Assert.Equal(line, dialogue.textDisplay.text);
            Until(() => helene.progressionStates == HP.Smoking);
        }
        // After the last line she can no longer be talked to; the check goes through the
        // IInteractable interface.
        Assert.False(((IInteractable)helene).CanInteract);

        // The dental facility: the receptionist finds the appointment, Sabine comes to the waiting room
        Enter("DentalFacility", DentalFacility);
        player = Find<PlayerController>();
        dialogue = Find<DialogueManager>();
        Receptionist receptionist = Find<Receptionist>();
        NurseSabine sabine = Find<NurseSabine>();
        FuckedRandolph randolph = Find<FuckedRandolph>();
        // z=1.5 is just past the trigger at z=1 that starts RemindingOfAppointment.
        WalkTo(player, Z(1.5f));
        Assert.Equal("Do you have an appointment?", dialogue.textDisplay.text);
        Until(() => receptionist.CanInteract);
        Talk(player, receptionist);
        Until(() => receptionist.progressionStates == Receptionist.ProgressionStates.Waiting3);
        // z=10 is the PlayerEnterWaitingRoom trigger, after which Sabine comes from her spawn
        // point at z=22.
        WalkTo(player, Z(10));
        Until(() => sabine.progressionStates == S.Encounter1);
        // A destroyed receptionist converts to false.
        Assert.False(receptionist);
        Assert.False(sabine.waitingRoomDoor.locked);

        // Walking off makes her catch up and reassure; left behind, she comes back annoyed; then the treatment seat
        WalkTo(player, Z(-8));
        Until(() => sabine.progressionStates == S.Reassuring1);
        Until(() => sabine.progressionStates == S.Annoyed);
        Until(() => sabine.progressionStates == S.GoingToTreatment);
        // Stops at z=27.5, short of the seat at z=30, where the waiting-room door must already be
        // open.
        WalkTo(player, new Vector3(3, 0, 27.5f));
        Assert.True(sabine.waitingRoomDoor.IsOpen);
        Interact(player, sabine.treatmentSeat.transform.position);
        Until(() => sabine.progressionStates == S.Equipping, 60);
        Assert.True(sabine.treatmentSeat.locked && player.IsSitting() && sabine.jawCrusherInHand.activeSelf);
        // Equip and both Advance calls are made directly at the matching states instead of waiting
        // for her to make them herself.
        sabine.Equip();
        Assert.True(sabine.jawCrusherOnHead.activeSelf);
        sabine.Advance();
        Until(() => sabine.progressionStates == S.Fumbling, 90);
        sabine.Advance();

        // The jaw crusher: the pressure rises, the teeth crack, then she leaves and Randolph comes
        Host.Step();
        Assert.True(player.handheldShakeIntensity > .5f);
        Until(() => sabine.progressionStates == S.Encounter6, 90);
        Assert.True(sabine.teeth.crackVFX.isPlaying);
        Assert.Equal(.5f, player.handheldShakeIntensity);
        Until(() => randolph.progressionStates == FuckedRandolph.ProgressionStates.Patrolling, 60);
        Host.Step();
        // After one more step Sabine is destroyed and the player is out of the seat.
        Assert.False(sabine);
        Assert.False(player.IsSitting());
        Assert.True(randolph.exitDoors[0].locked);

        // The boss: the Genius Loci speaks; a charge crashes; the loophole opens behind the player and Randolph charges into it
        Vector3 loophole = randolph.loophole.transform.position;
        WalkTo(player, loophole + Vector3.forward * 21);
        // Facing back towards the loophole at eye height 1.6 is when the voice line and the charge
        // are expected.
        LookAt(player, loophole + Vector3.up * 1.6f);
        Until(() => dialogue.textDisplay.text == "This ends now.");
        Until(() => randolph.progressionStates == FuckedRandolph.ProgressionStates.Crashed);
        Assert.False(randolph.loophole.activeSelf);
        // Looking at a point 50 units past the loophole turns the view away from it, and the
        // loophole then opens.
        LookAt(player, loophole + new Vector3(0, 1.6f, 50));
        Until(() => randolph.loophole.activeSelf);
        Assert.False(randolph.floorPiece.activeSelf);
        Until(() => ProgressionManager.fuckedRandolphDead);
        // NextScene is called directly once the death flag is set, and the Ending scene must
        // follow.
        randolph.NextScene();
        Until(() => ActiveScene == "Ending");

        // Randolph's death is saved; the dev console warps to the treatment and to Randolph
        NewRun();
        Load("DentalFacility", DentalFacility);
        Assert.True(ProgressionManager.fuckedRandolphDead);
        // EnterRandolph must place the player at (5,0,30), with no Sabine and Randolph already
        // patrolling.
        DevConsole.Console.Execute("EnterRandolph");
        Host.Step();
        Assert.Equal(new Vector3(5, 0, 30), Find<PlayerController>().transform.position);
        Assert.Null(Find<NurseSabine>());
        Assert.Equal(FuckedRandolph.ProgressionStates.Patrolling, Find<FuckedRandolph>().progressionStates);
    }

    #region Scene helpers

    /// <summary>
    /// The key starts hidden and picking it up calls Encounter2. The clock uses its own transform
    /// for both pointers and needs only an audio source and a bell.
    /// </summary>
    static void PatientHall()
    {
        Base();
        NurseHelene helene = Character<NurseHelene>("Helene", Z(3));
        helene.stoppingDistance = 1;
        // Two patrol points six units apart at z=3 keep her moving during the busy phase.
        helene.patrolPoints = new[] { Point(3, 3), Point(-3, 3) };
        helene.speedParticles = Add<ParticleSystem>("SpeedParticles", helene.transform);
        helene.chair = Point(0, 12);
        helene.exit = Point(0, -10);
        helene.sighSFX = Sfx();
        helene.officeKeys = new[] { new GameObject("OfficeKey") };
        helene.toPark = ScriptableObject.CreateInstance<SceneTransitionObject>();
        helene.toPark.nextScene = "Park";
        Keycard key = Add<Keycard>("Keycard");
        key.transform.position = new Vector3(1, 1, 11);
        key.gameObject.AddComponent<BoxCollider>().size = Vector3.one * .5f;
        key.keycardType = Keycard.KeycardType.Turquoise;
        key.onPickUp.AddListener(helene.Encounter2);
        key.gameObject.SetActive(false);
        helene.key = key.gameObject;
        Clock clock = Add<Clock>("Clock");
        clock.gameObject.AddComponent<AudioSource>();
        clock.shortPointer = clock.longPointer = clock.transform;
        clock.ticking = Sfx();
        clock.bellSFX = Add<AudioSource>("Bell");
    }

    /// <summary>
    /// Builds the lung at z=30 with its table at z=20. The meds are hidden in its hand 1.5 units
    /// up, the chase door at z=10 is locked, and triggers sit at z=2 and z=-5.
    /// </summary>
    static void OldWard()
    {
        Base();
        IronLung lung = Character<IronLung>("IronLung", Z(30));
        lung.stoppingDistance = 1;
        lung.wheelsSFX = Add<AudioSource>("Wheels", lung.transform);
        lung.tableLocation = Point(0, 20);
        lung.medsOnTable = new GameObject("Meds");
        GeneralPickup meds = Add<GeneralPickup>("MedsInHand", lung.transform);
        meds.transform.localPosition = Vector3.up * 1.5f;
        meds.gameObject.AddComponent<BoxCollider>().size = Vector3.one * .5f;
        // This Find works only because Base has already created the ProgressionManager earlier in
        // this builder.
        meds.onPickUp.AddListener(Find<ProgressionManager>().ObtainMeds2);
        meds.gameObject.SetActive(false);
        lung.medsInHand = meds.gameObject;
        lung.leavingLocation = Point(0, 40);
        lung.chaseStartPosition = Point(0, 30);
        lung.chaseDoor = Door(Z(10), true);
        lung.angrySFX = Sfx();
        lung.geniusLociDialogueTrigger = Hidden("GeniusLociTrigger");
        lung.triggers1 = Trigger(Z(2), lung.GoToTable).gameObject;
        GameplayTrigger chase = Trigger(Z(-5), lung.StartChase);
        lung.triggers2 = chase.gameObject;
        // The chase trigger starts inactive, so walking through z=-5 earlier does nothing.
        lung.triggers2.SetActive(false);
        IronLungArm arm = Add<IronLungArm>("IronLungArm");
        arm.gameObject.AddComponent<Animator>();
        arm.doorRenderer = Add<MeshFilter>("DoorRenderer");
        arm.glassVFX = Add<ParticleSystem>("GlassVFX");
        arm.glassSFX = Add<AudioSource>("GlassSFX");
        // The chase trigger has two listeners, StartChase and the arm's Activate, and both fire on
        // the same entry.
        chase.unityEvent.AddListener(arm.Activate);
    }

    /// <summary>
    /// Lays out the facility along z, reception at z=4, waiting room at z=10 to 18 and treatment at
    /// z=30. The boss area has the loophole at z=50 and a crash wall at z=62. Sabine and Randolph
    /// start 50 units off to each side.
    /// </summary>
    static void DentalFacility()
    {
        Base();
        Receptionist receptionist = Character<Receptionist>("Receptionist", Z(4));
        Trigger(Z(1), receptionist.RemindingOfAppointment);
        NurseSabine sabine = Character<NurseSabine>("Sabine", new Vector3(50, 0, 0));
        sabine.stoppingDistance = 1;
        sabine.receptionist = receptionist.gameObject;
        Trigger(Z(10), sabine.PlayerEnterWaitingRoom);
        sabine.spawnpoint = Point(0, 22);
        sabine.waitingRoomDoor = Door(Z(18), true);
        sabine.treatmentPosition = Point(0, 30);
        sabine.treatmentSeat = Add<Seat>("Seat");
        sabine.treatmentSeat.transform.position = new Vector3(3, .5f, 30);
        sabine.treatmentSeat.gameObject.AddComponent<BoxCollider>();
        sabine.treatmentSeat.sittingTransform = Point(3, 30);
        sabine.equipmentPosition = Point(-6, 30);
        sabine.equipPosition = Point(1, 31);
        sabine.fumblingPosition = Point(-4, 34);
        sabine.exitPosition = Point(0, 45);
        sabine.jawCrusherInHand = Hidden("CrusherInHand");
        sabine.jawCrusherOnHead = Hidden("CrusherOnHead");
        // One sound collection serves both the equip and the cracking sounds.
        sabine.equipSFX = sabine.crackingSFX = Sfx();
        sabine.machinerySFX = Add<AudioSource>("Machinery");
        sabine.crackingSource = Add<AudioSource>("Cracking");
        sabine.teeth = Add<Teeth>("Teeth");
        sabine.teeth.gameObject.AddComponent<AudioSource>();
        sabine.teeth.crackSFX = Sfx();
        sabine.teeth.crackVFX = Add<ParticleSystem>("CrackVFX");

        // Randolph is both kept in a local and handed to Sabine, the same object in both.
        FuckedRandolph randolph = sabine.fuckedRandolph = Character<FuckedRandolph>("FuckedRandolph", new Vector3(-50, 0, 0));
        randolph.stoppingDistance = 3;
        // The single patrol point doubles as his spawn point at (0,0,25).
        randolph.patrolPoints = new[] { randolph.spawnPoint = Point(0, 25) };
        randolph.wheel = Add<AudioSource>("Wheel", randolph.transform).transform;
        randolph.screams = randolph.cries = Sfx();
        randolph.thisEndsNow = Voice("This ends now.");
        randolph.geniusLociSource = Add<AudioSource>("GeniusLoci");
        // The Genius Loci source plays the clip of the "This ends now." voice line.
        randolph.geniusLociSource.clip = randolph.thisEndsNow.voiceActing;
        randolph.exitDoors = new[] { Door(Z(-20)) };
        randolph.floorPiece = new GameObject("FloorPiece");
        randolph.loophole = Point(0, 50).gameObject;
        randolph.loophole.SetActive(false);
        randolph.loopholeSource = Add<AudioSource>("LoopholeSource");
        // 1 << 9 selects only layer 9, the layer the wall below is put on, so a charge can crash
        // into that wall.
        randolph.crashMask = 1 << 9;
        BoxCollider wall = Add<BoxCollider>("Wall");
        wall.transform.position = new Vector3(0, 3, 62);
        // A wall 10 wide, 6 high and 1 deep, centred 3 up at z=62.
        wall.size = new Vector3(10, 6, 1);
        wall.gameObject.layer = 9;
    }

    static Vector3 Z(float z) => new Vector3(0, 0, z);

    /// <summary>
    /// Aims half a unit above the NPC's origin.
    /// </summary>
    static void Talk(PlayerController player, NPC npc) => Interact(player, npc.transform.position + Vector3.up * .5f);

    /// <summary>
    /// Returns an object that starts inactive, for props that appear later.
    /// </summary>
    static GameObject Hidden(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    /// <summary>
    /// A bare transform on the ground plane, used as a location.
    /// </summary>
    static Transform Point(float x, float z)
    {
        Transform point = new GameObject("Point").transform;
        point.position = new Vector3(x, 0, z);
        return point;
    }

    // Loads the next area as the game does (MapManager, without the fade)
    static void Enter(string scene, Action build)
    {
        // Registers the builder under the scene name before MapManager loads it. A single step
        // then lets the load happen before the caller looks objects up.
        Host.Scenes[scene] = build;
        MapManager.Load(scene, false);
        Host.Step();
    }

    // Runs frames until the condition holds (at most the given seconds)
    static void Until(Func<bool> condition, float seconds = 30)
    {
        // Each step counts 1/60 s, so 30 s allows 1800 frames and 90 s allows 5400. The final
        // Assert re-checks the condition, so running out of time fails the test.
        for (float t = 0f; !condition() && t < seconds; t += 1f / 60f) Host.Step();
        Assert.True(condition());
    }

    static AudioClipCollectionObject Sfx()
    {
        AudioClipCollectionObject sfx = ScriptableObject.CreateInstance<AudioClipCollectionObject>();
        // One placeholder clip is enough for the sound collections the scene needs.
        sfx.clips = new[] { Clip("Sfx") };
        return sfx;
    }

    static VoiceActingDialogue Voice(params string[] lines)
    {
        VoiceActingDialogue voice = ScriptableObject.CreateInstance<VoiceActingDialogue>();
        // The clip's second argument scales with the line count. Each subtitle starts at i /
        // count, so three lines start at 0, 1/3 and 2/3.
        voice.voiceActing = Clip("Voice", 2 * lines.Length);
        for (int i = 0; i < lines.Length; i++) voice.subtitles.Add(new VoiceActingDialogue.Subtitle((float)i / lines.Length, lines[i]));
        return voice;
    }

    /// <summary>
    /// Every door gets a trigger collider, the "Door" tag and an opening sound. It starts unlocked
    /// unless locked is passed.
    /// </summary>
    static Door Door(Vector3 position, bool locked = false)
    {
        Door door = Add<Door>("Door");
        door.transform.position = position;
        door.gameObject.AddComponent<AudioSource>();
        door.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        door.tag = "Door";
        door.doorOpening = Sfx();
        door.locked = locked;
        return door;
    }

    /// <summary>
    /// A trigger box at the position whose unityEvent calls the given action.
    /// </summary>
    static GameplayTrigger Trigger(Vector3 position, UnityAction action)
    {
        GameplayTrigger trigger = Add<GameplayTrigger>("Trigger");
        trigger.transform.position = position;
        trigger.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        trigger.unityEvent.AddListener(action);
        return trigger;
    }

    // Turns towards the point and holds W until the player is there
    static void WalkTo(PlayerController player, Vector3 point)
    {
        LookAt(player, point + Vector3.up * 1.6f);
        Keyboard.current.wKey.Press();
        Host.Run(Vector3.Distance(player.transform.position, point) / player.movementSpeed);
        Keyboard.current.wKey.Release();
        Host.Step();
    }

    #endregion
}
