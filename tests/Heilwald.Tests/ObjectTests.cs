/*
 * Builds small versions of game scenes and checks their interactable objects, pickups, machines
 * and triggers through player input and simulated time. Each test passes Load a lambda that
 * creates the player with Base and builds objects with Obj<T> and the other builders; it then
 * looks, presses E, walks or teleports, and advances time with Host.Run or Host.Step. Afterwards
 * it asserts the prompt text, the dialogue text, transforms, audio and progression flags,
 * including what ProgressionManager writes to Save/Progression.xml. Steps within a test build on
 * one another: doors stay open, items stay in the inventory and progression flags carry over into
 * the next step.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static GameScenes;

public class ObjectTests : GameTest
{
    /// <summary>
    /// Assigned inside each scene lambda, and again with Find after a scene change, because the
    /// Sickward lambda calls Base() without storing the player it returns.
    /// </summary>
    PlayerController player;

    #region Builders

    /// <summary>
    /// An object of the scene: the script on a box collider with an audio source (and a renderer), as the scene holds it
    /// </summary>
    static T Obj<T>(Vector3 position, float size = 1f, Transform parent = null) where T : Component
    {
        // The object is named after the script type, and the sound clip below is named after the
        // type too, so a Door gets the clip "DoorSFX".
        GameObject gameObject = new GameObject(typeof(T).Name);
        // Parenting happens first with worldPositionStays false, and the world position is set
        // after it, so position is in world space. The vault relies on this: it sits at its
        // parent's origin and moves when the parent is moved.
        gameObject.transform.SetParent(parent, false);
        gameObject.transform.position = position;
        // Every builder object gets a cube collider with edge size. Keys and cards use 0.3 and
        // most props 0.5, so neighbouring At places don't overlap.
        gameObject.AddComponent<BoxCollider>().size = Vector3.one * size;
        gameObject.AddComponent<AudioSource>().clip = Clip(typeof(T).Name + "SFX");
        gameObject.AddComponent<MeshRenderer>();
        // T is added last, so the collider, audio source and renderer already exist when Unity
        // runs T's Awake inside AddComponent.
        return gameObject.AddComponent<T>();
    }

    /// <summary>
    /// Wraps one clip in a collection, so whichever entry a script picks, it gets this clip.
    /// </summary>
    static AudioClipCollectionObject Clips(string name)
    {
        AudioClipCollectionObject clips = ScriptableObject.CreateInstance<AudioClipCollectionObject>();
        clips.clips = new[] { Clip(name) };
        return clips;
    }

    /// <summary>
    /// The i-th of eight places around the player's start, within reach
    /// </summary>
    static Vector3 At(int i) => V(2f * Mathf.Sin(i * Mathf.PI / 4f), 1f, 2f * Mathf.Cos(i * Mathf.PI / 4f));

    /// <summary>
    /// The At places have radius 2 at height 1: At(0) is (0,1,2), At(2) is (2,1,0), At(4) is
    /// (0,1,-2), At(6) is (-2,1,0), and the odd ones are diagonals such as At(1) = (1.41,1,1.41).
    /// </summary>
    static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);

    /// <summary>
    /// E is the interact key; prompts are asserted to change right after it without any time being
    /// run.
    /// </summary>
    static void E() => Press(Keyboard.current.eKey);

    /// <summary>
    /// An empty string means nothing interactable is in focus, or the object in focus has been used
    /// up.
    /// </summary>
    static string Prompt => Find<InteractionManager>().promptDisplay.text;

    static string Said => Find<DialogueManager>().textDisplay.text;

    /// <summary>
    /// Turns to the point and walks there with W, as the player would
    /// </summary>
    void WalkTo(Vector3 point)
    {
        // The aim point is lifted 1.6 units above the given ground point.
        LookAt(player, point + Vector3.up * 1.6f);
        Keyboard.current.wKey.Press();
        // Walks exactly long enough to cover the distance at movementSpeed: 5 units at speed 5
        // take 1 second of simulated time. The distance is measured from the player's current
        // position.
        Host.Run(Vector3.Distance(point, player.transform.position) / player.movementSpeed);
        Keyboard.current.wKey.Release();
        // One more frame runs with W released, so the player has stopped before the caller asserts
        // anything.
        Host.Step();
    }

    #endregion

    /// <summary>
    /// Adds what a Door needs on top of Obj&lt;T&gt;. The collider centre is shifted 0.5 along x
    /// and 1 up, so a door at (0,0,2) is aimed at through (0.5,1,2), which is J16's doorPoint. The
    /// linear curve makes the rotation follow time evenly, and the sound collection holds a single
    /// clip.
    /// </summary>
    static T Door<T>(Vector3 position) where T : Door
    {
        T door = Obj<T>(position);
        (door.gameObject.tag, door.GetComponent<BoxCollider>().center, door.initialDirectionMode) = ("Door", V(.5f, 1, 0), global::Door.InitialDirection.FrontBack);
        (door.doorRotationCurve, door.doorOpening, door.doorLocked) = (AnimationCurve.Linear(0, 0, 1, 1), Clips("DoorOpening"), Clip("DoorLocked"));
        return door;
    }

    [Fact]
    public void J16_Doors()
    {
        Door door = null, locked = null;
        ToiletPatient patient = null;
        // The lambda builds three doors: a plain one ahead at z 2, a locked one behind at z -2,
        // and a scene exit to the side at x -2.5.
        Load("OfficeArea", () =>
        {
            player = Base();
            door = Door<Door>(V(0, 0, 2));
            // A second collider, set as a trigger, spans world z 1 to 5 across the first door's
            // opening. The patient crawling from z 9 toward the player passes through it.
            BoxCollider trigger = door.gameObject.AddComponent<BoxCollider>();
            (trigger.isTrigger, trigger.center, trigger.size) = (true, V(.5f, 1, 1), V(1, 2, 4));
            patient = Character<ToiletPatient>("ToiletPatient", V(.5f, 0, 9));
            (patient.glassOfWater, patient.bell) = (new GameObject("Water"), new GameObject("Bell"));
            locked = Door<Door>(V(-.5f, 0, -2));
            locked.locked = true;
            // The key lies at (2,1,0), the At(2) place. It is picked up further down by
            // interacting at its own position.
            locked.requiredKey = Obj<Key>(V(2, 1, 0), 0.3f);
            locked.requiredKey.keyName = "Office Key";
            // The collider of this door is centred at x -2.5 + 0.5 = -2, which is why the test
            // aims at (-2,1,0) to leave the area.
            Door<Door>(V(-2.5f, 0, 0)).targetScene = "Sickward";
        });
        // Each aim point is the door's position plus its collider centre: (0,0,2) + (0.5,1,0)
        // gives (0.5,1,2), and (-0.5,0,-2) + (0.5,1,0) gives (0,1,-2).
        Vector3 doorPoint = V(.5f, 1, 2), lockedPoint = V(0, 1, -2);

        // The door opens away from the player and closes again
        LookAt(player, doorPoint);
        Assert.Equal("Open", Prompt);
        E();
        Host.Run(1);
        // DeltaAngle turns the stored yaw, for example 285, into -75, so the check does not depend
        // on how Unity wraps Euler angles.
        Assert.InRange(Mathf.DeltaAngle(0f, door.transform.localEulerAngles.y), -80f, -70f);
        Assert.Equal("Close", Prompt);
        E();
        Host.Run(1);
        Assert.InRange(Mathf.DeltaAngle(0f, door.transform.localEulerAngles.y), -5f, 5f);

        // The patient crawling up to the player opens it away from himself
        patient.ApproachPlayer();
        Host.Run(3);
        // The patient comes from the far side, so the door swings the other way, to about +75. The
        // swing direction depends on which side the door is opened from.
        Assert.InRange(Mathf.DeltaAngle(0f, door.transform.localEulerAngles.y), 70f, 80f);

        // Locked: "Open" until tried, then "Locked"; the key opens it
        LookAt(player, lockedPoint);
        Assert.Equal("Open", Prompt);
        // Only a failed try switches the prompt to "Locked" and plays the doorLocked clip as a
        // one-shot.
        E();
        Assert.Equal("Locked", Prompt);
        Assert.Contains(locked.doorLocked, locked.GetComponent<AudioSource>().oneShots);
        // Picking up the key comes first, so that the next interaction with the door opens it.
        Interact(player, locked.requiredKey.transform.position);
        Interact(player, lockedPoint);
        Host.Run(1);
        Assert.True(locked.IsOpen);

        // Leaving the area loads the target scene; its door back places the player at its spawn point
        Transform spawn = null;
        SecurityDoor security = null;
        Barrier barrier = null;
        VaultDoor vault = null;
        Door exit = null;
        // Sickward is registered as a lambda. It builds the scene only when the exit door loads
        // Sickward, so the locals it assigns stay null until then.
        Host.Scenes["Sickward"] = () =>
        {
            Base();
            Door back = Door<Door>(V(5, 0, 5));
            back.targetScene = "OfficeArea";
            // spawn is assigned inside the chained assignment, so the test can compare the
            // player's new position with (5,0,3).
            back.spawnPoint = spawn = new GameObject("Spawn").transform;
            spawn.position = V(5, 0, 3);
            security = Door<SecurityDoor>(V(7, 0, 3));
            (security.requiredCard, security.alarm) = (Keycard.KeycardType.Red, Clip("Alarm"));
            // The Red keycard at (3,1,3) matches the security door's requiredCard.
            Obj<Keycard>(V(3, 1, 3), 0.3f).keycardType = Keycard.KeycardType.Red;
            barrier = Obj<Barrier>(V(5, 1, 1));
            // The crowbar for the barrier lies at (3.5,1,1.5).
            Obj<GeneralPickup>(V(3.5f, 1, 1.5f)).pickupType = GeneralPickup.PickupType.Crowbar;
            // The fire door's RangeDetector child has range 3. WalkTo(20,0,1) later stops 2 units
            // from the door at (20,0,3), inside that range.
            Add<RangeDetector>("Range", Obj<FireDoor>(V(20, 0, 3)).transform).range = 3f;
            vault = Obj<VaultDoor>(Vector3.zero, 1f, new GameObject("Vault").transform);
            // The vault was placed at its parent's origin, so moving the parent to (0,0,20) moves
            // the vault there as well; its world y starts at 0.
            vault.transform.parent.position = V(0, 0, 20);
            vault.alarmAudioSource = Add<AudioSource>("VaultAlarm");
            vault.alarmAudioSource.clip = Clip("VaultAlarm", 20f);
            exit = Door<Door>(V(20, 0, -1.5f));
            (exit.transitionInsteadOfLoad, exit.transition) = (true, ScriptableObject.CreateInstance<SceneTransitionObject>());
            exit.transition.nextScene = "Cafeteria";
        };
        LookAt(player, V(-2, 1, 0));
        Assert.Equal("Leave Area?", Prompt);
        E();
        Host.Run(1.5f);
        Assert.Equal("Sickward", ActiveScene);
        // The player from OfficeArea is not reused after the scene change; the player is looked up
        // again in Sickward.
        player = Find<PlayerController>();
        Assert.Equal(spawn.position, player.transform.position);

        // The security door without its keycard: locked; with it: the alarm and it opens
        Vector3 securityPoint = V(7.5f, 1, 3);
        // The security door's aim point is its position (7,0,3) plus the collider centre.
        Interact(player, securityPoint);
        Assert.Equal("Locked", Prompt);
        Interact(player, V(3, 1, 3));
        LookAt(player, securityPoint);
        Assert.Equal("Open", Prompt);
        E();
        Host.Run(1);
        Assert.True(security.IsOpen);
        Assert.Contains(security.alarm, security.GetComponent<AudioSource>().oneShots);

        // The barrier can be pried only with the crowbar
        LookAt(player, barrier.transform.position);
        // Without the crowbar the barrier shows no prompt at all; there is no "Locked" text for
        // it.
        Assert.Equal("", Prompt);
        Interact(player, V(3.5f, 1, 1.5f));
        LookAt(player, barrier.transform.position);
        Assert.Equal("Pry Barrier", Prompt);
        E();
        // Prying disables the barrier's collider, which opens the passage, and starts its sound.
        Assert.False(barrier.GetComponent<BoxCollider>().enabled);
        Assert.True(barrier.GetComponent<AudioSource>().isPlaying);

        // The vault door rises with its alarm, as the scene's event opens it
        vault.Open();
        Host.Run(10);
        // The vault rises from world y 0 to about 10 over 10 seconds of simulated time.
        Assert.InRange(vault.transform.position.y, 9.9f, 10.1f);
        Assert.True(vault.alarmAudioSource.isPlaying);

        // Near the fire door its registered interaction shows and E uses it
        WalkTo(V(20, 0, 1));
        Assert.Equal("Open", Prompt);
        E();
        // The fire door's interaction is used once, and after that no prompt remains.
        Assert.Equal("", Prompt);

        // A transition door plays its transition
        Interact(player, V(20.5f, 1, -1.5f));
        Host.Run(3);
        Assert.Equal("Transition_Lore", ActiveScene);
        Assert.Same(exit.transition, SceneTransition.currentTransition);
    }

    /// <summary>
    /// Builds the Cafeteria for J17, with one pickup at each of At(0) to At(6) (match, keycard,
    /// newspaper, golden toilet, crown, trashcan, garlic). It is used for both loads, so whatever
    /// is missing on the second load shows what was saved.
    /// </summary>
    static void Pickups()
    {
        Base();
        Obj<GeneralPickup>(At(0), 0.5f).pickupType = GeneralPickup.PickupType.Match;
        Obj<Keycard>(At(1), 0.5f).keycardType = Keycard.KeycardType.Green;
        // The newspaper's previousScene is Sickward; when the player arrives from OfficeArea, the
        // newspaper is asserted to be absent.
        Newspaper newspaper = Obj<Newspaper>(At(2), 0.5f);
        (newspaper.newspaperType, newspaper.previousScene) = (Newspaper.NewspaperType.Cafeteria_Sickroom, "Sickward");
        (newspaper.pickUpDialogue, newspaper.pickUpSFX) = (new[] { "A newspaper." }, Clips("Paper"));
        Obj<GoldenToilet>(At(3), 0.5f).gameObject.AddComponent<ParticleSystem>();
        Obj<Crown>(At(4), 0.5f);
        Obj<Trashcan>(At(5), 0.5f);
        Obj<SpicePickup>(At(6), 0.5f).spiceType = SpicePickup.SpiceType.Garlic;
    }

    [Fact]
    public void J17_Pickups()
    {
        // Arriving from elsewhere: no newspaper; no crown before the soup was seasoned
        MapManager.previousScene = "OfficeArea";
        Load("Cafeteria", Pickups);
        Assert.Null(Find<Newspaper>());
        Assert.Null(Find<Crown>());

        MapManager.previousScene = "Sickward";
        // The same scene is reloaded with previousScene Sickward. The Step lets the load finish
        // before the player is looked up.
        MapManager.Load("Cafeteria", false);
        Host.Step();
        player = Find<PlayerController>();
        // Every place except At(4) is used, because the crown is not there before the soup has
        // been seasoned.
        foreach (int i in new[] { 0, 1, 2, 3, 5, 6 }) Interact(player, At(i));
        Assert.True(player.HasItem(GeneralPickup.PickupType.Match | GeneralPickup.PickupType.Trash));
        // The match, the only GeneralPickup in the scene, is removed from the scene once it is
        // picked up.
        Assert.Null(Find<GeneralPickup>());
        Assert.Equal("A newspaper.", Said);
        Assert.Equal(new[] { SpicePickup.SpiceType.Garlic }, SpicePickup.collectedSpices);
        Assert.False(Find<GoldenToilet>().CanInteract);
        LookAt(player, At(5));
        // After the trashcan is used, it no longer shows a prompt.
        Assert.Equal("", Prompt);

        // The game restarts after the soup was seasoned: what was picked up stays gone, the crown is there
        ProgressionManager.soupWasSeasoned = true;
        // Save writes the flag to Save/Progression.xml before NewRun, so the restarted run reads
        // it back.
        ProgressionManager.Save();
        NewRun();
        Load("Cafeteria", Pickups);
        Assert.Null(Find<Keycard>());
        Assert.Null(Find<Newspaper>());
        // The keycard, newspaper and golden toilet were used in the earlier run and stay gone
        // after the restart.
        Assert.Null(Find<GoldenToilet>());
        Interact(Find<PlayerController>(), At(4));
        Assert.Null(Find<Crown>());
        Assert.Equal("It's the birthday patient's paper crown", Said);
        // Checks the raw XML for the saved boolean, so it tests what was written to disk and not
        // the static field.
        Assert.Contains("CrownWasObtained\" type=\"System.Boolean\" value=\"True", System.IO.File.ReadAllText("Save/Progression.xml"));
    }

    [Fact]
    public void J18_KnowledgePedestal()
    {
        KnowledgePedestal pedestal = null;
        // The flag is set before Load, so Dokhu and the pedestal are built with it already in
        // place.
        ProgressionManager.dokhuHasGregory = true;
        Load("HausersLibrary", () =>
        {
            player = Base();
            pedestal = Obj<KnowledgePedestal>(At(0));
            (pedestal.display, pedestal.drawer) = (Add<Transform>("Display", pedestal.transform), Add<Transform>("Drawer", pedestal.transform));
            pedestal.keycard = Obj<Keycard>(At(1), 0.3f).gameObject;
            (pedestal.turnSFX, pedestal.insertSFX, pedestal.unlockSFX) = (Clips("Turn"), Clips("Insert"), Clip("Unlock"));
            // Dokhu stands at (2,0,0) and is spoken to at (2,0.5,0). He starts in the Waiting2
            // state.
            Dokhu_Library dokhu = Character<Dokhu_Library>("Dokhu", V(2, 0, 0));
            (dokhu.progressionStates, dokhu.hat, dokhu.crown) = (Dokhu_Library.ProgressionStates.Waiting2, new GameObject("Hat"), new GameObject("Crown"));
        });

        // Locked until Dokhu tells of it
        Interact(player, At(0));
        Assert.Equal("A weird pedestal.", Said);
        Interact(player, V(2, .5f, 0));
        Assert.Equal("See that thing over there?", Said);
        // Waits 31 seconds of simulated time for Dokhu's talk to finish and set pedestalUnlocked.
        Host.Run(31);
        Assert.True(ProgressionManager.pedestalUnlocked);
        LookAt(player, At(0));
        Assert.Equal("Insert Item of Knowledge", Prompt);
        E();
        // With no newspapers in possession, E gives this line instead of inserting anything.
        Assert.Equal("I don't have anything to insert.", Said);

        // Each obtained newspaper is inserted and turns it; after the fifth the drawer opens with the keycard
        ProgressionManager.newspapersInPosession = 0b11111;
        Assert.False(pedestal.keycard.activeSelf);
        // Each insertion takes about a second. The display yaw goes 240, 180, 120, 60 and 0, which
        // is 60 degrees less each time, i * 60 with i counting down.
        for (int i = 4; i >= 0; i--)
        {
            E();
            Host.Run(1.1f);
            Assert.Equal(i * 60f, pedestal.display.localEulerAngles.y, 0.5f);
        }
        Host.Run(1);
        Assert.Equal(5, ProgressionManager.newspapersInserted);
        // After the fifth insertion the drawer slides out to local z 1.5 and the keycard inside it
        // is shown.
        Assert.Equal(1.5f, pedestal.drawer.localPosition.z, 0.05f);
        Assert.True(pedestal.keycard.activeSelf);
        Assert.Equal("", Prompt);
    }

    [Fact]
    public void J19_Clock()
    {
        Clock clock = null;
        NurseHelene helene = null;
        Load("PatientHall", () =>
        {
            player = Base();
            // The clock stands at At(0) and starts at 5 hours, which the inspection reads out as
            // "5 PM?".
            clock = Obj<Clock>(At(0));
            (clock.shortPointer, clock.longPointer) = (Add<Transform>("Short", clock.transform), Add<Transform>("Long", clock.transform));
            (clock.hours, clock.ticking, clock.bellSFX, clock.bellStopSFX) = (5, Clips("Tick"), Add<AudioSource>("Bell"), Clip("BellStop"));
            clock.bellSFX.clip = Clip("Bell", 30f);
            helene = Character<NurseHelene>("Helene", V(20, 0, 0));
            (helene.patrolPoints, helene.chair, helene.speedParticles) = (new[] { Add<Transform>("Patient") }, Add<Transform>("Chair"), Add<ParticleSystem>("Speed"));
            helene.patrolPoints[0].position = V(30, 0, 0);
        });

        // Inspect, then turn the hour hand to 10
        Interact(player, At(0));
        Assert.Equal("5 PM?", Said);
        Assert.Equal("Turn Clock Hand", Prompt);
        // Five presses take the hours from 5 to 10, leaving the long pointer at 60 degrees about
        // x.
        for (int i = 0; i < 5; i++) E();
        Assert.Equal(60f, Mathf.DeltaAngle(0f, clock.longPointer.localEulerAngles.x), 0.5f);

        // At 10:00 the bell rings, Helene thanks, then the player speaks and the bell stops
        Host.Run(1);
        while (clock.minutes != 0) Host.Step();
        Assert.True(clock.bellSFX.isPlaying);
        Assert.Equal(NurseHelene.ProgressionStates.Thanking, helene.progressionStates);
        Host.Run(2.1f);
        Assert.Equal("There we go!", Said);
        Host.Run(3);
        Assert.False(clock.bellSFX.isPlaying);
        // Stopping the bell plays bellStopSFX as a one-shot on the bell's own source.
        Assert.Contains(clock.bellStopSFX, clock.bellSFX.oneShots);

        DevConsole.Console.Execute("Solve");
        // The "Solve" console command sets the clock to 10:59, one minute before the hour that
        // rings the bell.
        Assert.Equal((10, 59), (clock.hours, clock.minutes));
    }

    /// <summary>
    /// Builds a loophole guide at (x,1,0). It has a child light at intensity 0, a humming clip and
    /// child particles; only the clip's playing state is asserted.
    /// </summary>
    static LoopholeGuide Guide(float x)
    {
        LoopholeGuide guide = Obj<LoopholeGuide>(V(x, 1, 0));
        (Add<Light>("Light", guide.transform).intensity, guide.GetComponent<AudioSource>().clip) = (0f, Clip("Hum", 60f));
        Add<ParticleSystem>("Particles", guide.transform);
        return guide;
    }

    [Fact]
    public void J20_Machines()
    {
        Generator generator = null;
        Lever lever = null;
        Plug plug = null;
        OilLamp lamp = null;
        Shower shower = null;
        JudgementPedestal judgement = null;
        LoopholeGuide guide = null;
        RoamingSickness sickness = null;
        Load("ElectroshockWard", () =>
        {
            player = Base();
            // The eight machines take At(0) to At(7), all around the player's start, so each can
            // be used from where the player stands.
            generator = Obj<Generator>(At(0), 0.5f);
            (generator.lever, generator.leverInterpolation, generator.light) = (Add<Transform>("Lever", generator.transform), AnimationCurve.Linear(0, 0, 1, 1), Add<Light>("Light"));
            (generator.lightRenderer, generator.targetLightMaterial, generator.prompt) = (Add<MeshRenderer>("Bulb"), new Material(), "Shut Down");
            lever = Obj<Lever>(At(1), 0.5f);
            (lever.smoothingCurve, lever.prompt) = (AnimationCurve.Linear(0, 0, 1, 1), "Pull");
            Add<Transform>("Handle", lever.transform);
            plug = Obj<Plug>(At(2), 0.5f);
            (plug.plug, plug.pullSFX, plug.popSFX) = (Add<Transform>("Plug", plug.transform), Clips("Pull"), Clip("Pop"));
            Obj<PlugShut>(At(3), 0.5f);
            lamp = Obj<OilLamp>(At(4), 0.5f);
            (lamp.depleteMatches, lamp.lightSFX) = (true, Clip("Light"));
            Add<Light>("Light", lamp.transform).intensity = 0f;
            Add<ParticleSystem>("Flame", lamp.transform);
            shower = Obj<Shower>(At(5), 0.5f);
            (shower.audioSource, shower.water, shower.waterRenderer) = (shower.GetComponent<AudioSource>(), new GameObject("Water"), Add<MeshRenderer>("WaterMesh"));
            shower.water.SetActive(false);
            Bell bell = Obj<Bell>(At(6), 0.5f);
            judgement = Obj<JudgementPedestal>(At(7), 0.5f);
            (judgement.roller, judgement.turnSFX, judgement.passOn2) = (Add<Transform>("Roller", judgement.transform), Clips("Turn"), true);
            HintInteractable hint = Obj<HintInteractable>(V(0, 2.6f, 1.5f), 0.5f);
            hint.hint = new[] { "Someone scratched a name here." };
            guide = Guide(40f);
            // Two guides at x 40 and x 80, linked through next. When the player gets near the
            // first, the second takes over.
            guide.next = Guide(80f);
            sickness = Obj<RoamingSickness>(V(-30, 0, 0));
            (sickness.screams, sickness.footstepsBase, sickness.footstepsSickness) = (Clips("Scream"), Clips("Step"), Clips("Sick"));
            sickness.patrolPoints = new[] { Add<Transform>("Patrol") };
            // The scene's events
            lever.onTrigger.AddListener(sickness.Activate);
            bell.onRing.AddListener(sickness.Charge);
            plug.onPop.AddListener(guide.Begin);
        });

        // The generator is switched off once: its lever turns, its light goes red
        Interact(player, At(0));
        // The generator can be switched off only once, so afterwards its prompt is empty.
        Host.Run(1.1f);
        Assert.Equal(Color.red, generator.light.color);
        Assert.Equal("", Prompt);

        // The lever, pulled once, wakes the roaming sickness; the bell makes it charge
        Interact(player, At(1));
        Host.Run(1.1f);
        // The lever's first child, the Handle, turns to 45 degrees about x once it is pulled.
        Assert.Equal(45f, Mathf.DeltaAngle(0f, lever.transform.GetChild(0).localEulerAngles.x), 0.5f);
        Assert.Equal("", Prompt);
        // Waking the sickness plays at least one one-shot on its audio source.
        Assert.NotEmpty(sickness.GetComponent<AudioSource>().oneShots);

        Interact(player, At(6));
        Host.Run(3);
        // The sickness starts at (-30,0,0); the charge brings it within 5.1 units of the player in
        // 3 seconds.
        Assert.InRange(Vector3.Distance(sickness.transform.position, player.transform.position), 0f, 5.1f);

        // The plug is pulled until it pops; the loophole guides lead the way one after the other
        LookAt(player, At(2));
        // Eight presses pull the plug until it pops, after which the prompt is empty.
        for (int i = 0; i < 8; i++) E();
        Assert.Equal("", Prompt);
        Host.Run(1.1f);
        // Unity's == treats a destroyed object as null, which Assert.Null would not catch, so the
        // popped plug is checked with ==.
        Assert.True(plug.plug == null);
        Assert.True(guide.GetComponent<AudioSource>().isPlaying);
        // Walking to x 25 brings the player toward the first guide at x 40. Its hum stops and the
        // next guide's hum starts.
        WalkTo(V(25, 0, 0));
        Host.Run(2.1f);
        Assert.False(guide.GetComponent<AudioSource>().isPlaying);
        Assert.True(guide.next.GetComponent<AudioSource>().isPlaying);
        // The player is moved back to the origin, facing yaw 0, so the remaining At places are in
        // reach again.
        player.Teleport(Vector3.zero, 0f);

        // The oil lamp needs a match, and uses up the last one
        Interact(player, At(4));
        Assert.Equal("I don't have anything to light it with.", Said);
        // The player is still looking at the lamp, so a bare E lights it with the match just
        // given.
        player.PickUp(GeneralPickup.PickupType.Match);
        E();
        Assert.Equal("Damnit, that was my last match.", Said);
        // With depleteMatches set, lighting the lamp uses up the match, and this was the only one.
        Assert.False(player.HasItem(GeneralPickup.PickupType.Match));
        Host.Run(1.1f);
        Assert.InRange(lamp.GetComponentInChildren<Light>().intensity, 1.5f, 2.5f);

        // The shower runs for a while
        Interact(player, At(5));
        Assert.True(shower.water.activeSelf && shower.audioSource.isPlaying);
        Host.Run(5.5f);
        // After about 5 seconds the water and its sound stop, and the shower can be used again.
        Assert.False(shower.water.activeSelf || shower.audioSource.isPlaying);
        Assert.Equal("Take a shower", Prompt);

        // The judgement pedestal turns to its next state
        Interact(player, At(7));
        // A single interaction leaves the judgement pedestal in state 2, and with passOn2 set that
        // counts as a valid configuration.
        Assert.Equal(2, judgement.state);
        Assert.True(judgement.IsInValidConfiguration());

        // A hint is told once
        Interact(player, V(0, 2.6f, 1.5f));
        Assert.Equal("Someone scratched a name here.", Said);
        Assert.Null(Find<HintInteractable>());

        // The glued plug's inspection is saved: after the area loads, it is "another"
        Interact(player, At(3));
        Assert.Equal("What is this?", Said);
        // The same scene is reloaded. The second inspection giving a different line shows that the
        // first one was saved.
        MapManager.Load("ElectroshockWard", false);
        Host.Step();
        Interact(Find<PlayerController>(), At(3));
        Assert.Equal("Another plug!", Said);
    }

    [Fact]
    public void J21_Soup()
    {
        SpiceDistributer distributer = null;
        BirthdayPatient patient = null;
        ChefSauer sauer = null;
        Fleischsuppe soup = null;
        Load("Cafeteria", () =>
        {
            player = Base();
            distributer = Add<SpiceDistributer>("Spices");
            // Six spices of types 0 to 5 are first placed far off at z 30, and the distributer
            // then moves them to the spawnpoints. The first three spawnpoints go to the pantry,
            // the rest to the freezer.
            for (int i = 0; i < 6; i++)
            {
                SpicePickup spice = Obj<SpicePickup>(Vector3.forward * 30f, 0.3f);
                (spice.spiceType, spice.pickupSFX) = ((SpicePickup.SpiceType)i, Clip("Spice"));
                distributer.spices.Add(spice);
                (i < 3 ? distributer.pantrySpawnpoints : distributer.freezerSpawnpoints).Add(Add<Transform>("Spawnpoint"));
            }
            // The pantry gets At(0) to At(2), with x + z of 2, 2.83 and 2; the freezer gets At(4)
            // to At(6), with -2, -2.83 and -2. The asserts below use this sign of x + z to tell
            // the two apart.
            for (int i = 0; i < 3; i++) (distributer.pantrySpawnpoints[i].position, distributer.freezerSpawnpoints[i].position) = (At(i), At(i + 4));
            patient = distributer.birthdayPatient = Character<BirthdayPatient>("BirthdayPatient", V(0, 0, 10));
            patient.crown = new GameObject("Crown");
            // The chef stands at (-1.4,0,1.4), beside At(7), and the test aims there to season.
            patient.sauer = sauer = Character<ChefSauer>("Sauer", V(-1.4f, 0, 1.4f));
            sauer.GetComponent<CharacterController>().center = Vector3.up;
            (sauer.wheelsSFX, sauer.cookingSFX, sauer.steamClosedVFX, sauer.steamOpenVFX) = (Add<AudioSource>("Wheels"), Add<AudioSource>("Cooking"), Add<ParticleSystem>("Closed"), Add<ParticleSystem>("Open"));
            (sauer.dontSeasonMeSFX, sauer.patrolPoints) = (Clips("DontSeasonMe"), new[] { Add<Transform>("Patrol") });
            (sauer.backWheels, sauer.frontWheels) = (Add<Transform>("BackWheels", sauer.transform), Add<Transform>("FrontWheels", sauer.transform));
            // The soup is at At(3), (1.41,1,-1.41).
            soup = Obj<Fleischsuppe>(At(3), 0.5f);
            (soup.birthdayPatient, soup.toBackyard) = (patient, ScriptableObject.CreateInstance<SceneTransitionObject>());
        });

        // The spices are spread over the pantry's (ahead, right) and the freezer's spawnpoints; the recipe takes from both
        SpicePickup[] spices = Object.FindObjectsOfType<SpicePickup>(), recipe = spices.Where(x => patient.recipe.Contains(x.spiceType)).ToArray();
        // All six positions must be distinct and each must fall in the pantry or the freezer, with
        // x + z above 1.9 or below -1.9.
        Assert.Equal(6, spices.Select(x => x.transform.position).Distinct().Count(x => x.x + x.z > 1.9f || x.x + x.z < -1.9f));
        Assert.Contains(recipe, x => x.transform.position.x + x.transform.position.z > 0f);
        Assert.Contains(recipe, x => x.transform.position.x + x.transform.position.z < 0f);

        // The player collects the recipe's spices and seasons the chef's soup with them
        foreach (SpicePickup spice in recipe) Interact(player, spice.transform.position);
        // Collecting the recipe's spices gives three collected spices.
        Assert.Equal(3, SpicePickup.collectedSpices.Count);
        Assert.False(patient.IsSoupSeasoned());
        LookAt(player, V(-1.4f, 1, 1.4f));
        Assert.Equal("Season the Fleischsuppe", Prompt);
        E();
        // Seasoning uses up every collected spice.
        Assert.Empty(SpicePickup.collectedSpices);
        Assert.True(patient.IsSoupSeasoned());

        // The soup knows it was seasoned right and saves it; the player passes out
        Interact(player, At(3));
        Assert.Contains("SoupWasSeasoned\" type=\"System.Boolean\" value=\"True", System.IO.File.ReadAllText("Save/Progression.xml"));
        // About 4.5 seconds after the soup is used, the transition scene is active.
        Host.Run(4.5f);
        Assert.Equal("Transition_Lore", ActiveScene);
    }

    /// <summary>
    /// Builds a trigger box of edge size at (x,1,z). With the default size 2 it spans x - 1 to x +
    /// 1 and z - 1 to z + 1.
    /// </summary>
    static T Trigger<T>(float x, float z = 0f, float size = 2f) where T : Component
    {
        T trigger = Obj<T>(V(x, 1, z), size);
        trigger.GetComponent<BoxCollider>().isTrigger = true;
        return trigger;
    }

    /// <summary>
    /// The player arrives at a place (facing along the yaw); the triggers run and what they do shows
    /// </summary>
    void Enter(float x, float yaw = 90f, float z = 0f)
    {
        // Teleporting skips everything in between, so only the trigger at the arrival point is
        // entered.
        player.Teleport(V(x, 0, z), yaw);
        // Two frames are stepped after the move, so the caller can assert what the trigger did
        // straight away.
        Host.Step();
        Host.Step();
    }

    [Fact]
    public void J22_Triggers()
    {
        Hauser hauser = null;
        VoiceActingDialogueTrigger voice = null;
        SmoothTeleportTrigger smooth = null;
        LoopholeTrigger loophole = null;
        WolframShower wolfram = null;
        WolframCleaner cleaner = null;
        SoapShowerTrigger soap = null;
        Load("Bathhouse", () =>
        {
            player = Base();
            // Wolfram runs from the player under the pipe; the cleaner patrols over the soap place
            wolfram = Character<WolframShower>("Wolfram", V(0, 0, -10));
            (wolfram.state, wolfram.patrolPoints, wolfram.gagSFX, wolfram.shreakSFX, wolfram.painSFX) = (WolframShower.States.Idling, new[] { Add<Transform>("Pool") }, Clips("Gag"), Clips("Shreak"), Clips("Pain"));
            wolfram.patrolPoints[0].position = V(0, 0, -30);
            Trigger<PipeBonkTrigger>(0f, -20f, 4f).wolframShower = wolfram;
            // The cleaner patrols from z 45 to z -20 along x -2 and crosses the soap trigger at
            // (-2,1,0), the At(6) place.
            cleaner = Character<WolframCleaner>("Cleaner", V(-2, 0, 45));
            (cleaner.patrolPoints, cleaner.searchingSFX, cleaner.exitKey) = (new[] { Add<Transform>("Drain") }, Clips("Search"), new GameObject("ExitKey"));
            cleaner.patrolPoints[0].position = V(-2, 0, -20);
            soap = Trigger<SoapShowerTrigger>(-2f, 0f, 1f);
            (soap.soapOnGround, soap.bubbles, soap.bubblesSFX, soap.wolframCleaner) = (new GameObject("Soap"), Add<ParticleSystem>("Bubbles"), Add<AudioSource>("BubblesSFX"), cleaner);
            soap.showers = new[] { Obj<Shower>(At(7), 0.5f) };
            (soap.showers[0].audioSource, soap.showers[0].water, soap.showers[0].waterRenderer) = (soap.showers[0].GetComponent<AudioSource>(), new GameObject("Water"), Add<MeshRenderer>("WaterMesh"));
            smooth = Obj<SmoothTeleportTrigger>(At(1), 0.5f);
            (smooth.destination, smooth.fader, smooth.prompt) = (Add<Transform>("Destination"), Find<MapManager>().fader, "Climb Through");
            smooth.destination.position = V(0, 0, 100);
            Trigger<PlayerMonologueTrigger>(10f).monologue = new[] { "Smells of chlorine." };
            (Trigger<TeleportTrigger>(20f).offset, Find<TeleportTrigger>().isRetriggerable) = (Vector3.forward * 10f, true);
            hauser = Character<Hauser>("Hauser", V(100, 0, 0));
            hauser.warpSFX = Clips("Warp");
            voice = Trigger<VoiceActingDialogueTrigger>(70f);
            (voice.interlocuter, voice.audioSource, voice.voiceActing) = (hauser, voice.GetComponent<AudioSource>(), ScriptableObject.CreateInstance<VoiceActingDialogue>());
            (voice.voiceActing.voiceActing, voice.voiceActing.subtitles) = (Clip("HauserVoice", 4f), new() { new(0f, "Who's there?"), new(0.5f, "Show yourself!") });
            Trigger<GameplayTrigger>(50f).commands = new[] { "LoadMap Attic" };
            // The trigger at x 30 runs its commands for Hauser through customCharacterTarget, not
            // for the player.
            GameplayTrigger unload = Trigger<GameplayTrigger>(30f);
            (unload.commands, unload.customCharacterTarget) = (new[] { "Save Progress", "UnloadMap Attic" }, hauser);
            HauserTeleportTrigger warp = Trigger<HauserTeleportTrigger>(40f);
            // The warp trigger at x 40 sends Hauser to the unload trigger at x 30, which is why
            // his x ends up between 29 and 31.
            warp.destination = unload.transform;
            loophole = Trigger<LoopholeTrigger>(-2f, 20f);
            loophole.loopholePosition = Add<Transform>("Loophole");
        });

        // Wolfram bonks his head on the pipe; with the shower running, the soap bubbles and the cleaner slips on it
        Host.Run(4);
        Assert.True(wolfram.hasBonked);
        Interact(player, At(7));
        LookAt(player, At(6));
        Assert.Equal("", Prompt);
        // The "Place Soap" prompt appears only while the player holds a Key item; a Step refreshes
        // it.
        player.PickUp(GeneralPickup.PickupType.Key);
        Host.Step();
        Assert.Equal("Place Soap", Prompt);
        E();
        Assert.True(soap.soapOnGround.activeSelf && soap.bubbles.isPlaying);
        Assert.Equal("This should make the floor nice and slippery!", Said);
        Host.Run(8);
        Assert.Equal(WolframCleaner.States.Dead, cleaner.state);
        Assert.True(cleaner.exitKey.activeSelf);
        // The cleaner's death counts as one loophole used.
        Assert.Equal(1, ProgressionManager.loopholesUsed);

        // Climbing through: the screen fades, the player is moved, the screen clears
        Interact(player, At(1));
        Host.Run(1.1f);
        Assert.Equal(V(0, 0, 100), player.transform.position);
        Host.Run(3.2f);
        // The fader's alpha is back at zero or below after the move.
        Assert.True(smooth.fader.color.a <= 0f);

        // A trigger fires once for the player; a retriggerable one again
        Enter(10f);
        Assert.Equal("Smells of chlorine.", Said);
        Host.Run(3);
        Enter(0f);
        Enter(10f);
        // Leaving for x 0 and coming back to x 10 says nothing: the monologue trigger fires only
        // once.
        Assert.Equal("", Said);
        for (int i = 0; i < 2; i++)
        {
            Enter(20f);
            Assert.Equal(V(20, 0, 10), player.transform.position);
        }

        // Voice acting: the clip plays, its subtitles are timed from it and go on however far Hauser is
        Enter(70f);
        Assert.Equal("Who's there?", Said);
        Assert.True(voice.audioSource.isPlaying);
        Host.Run(2.1f);
        // The second subtitle is shown about two seconds in, while the clip is still playing.
        Assert.Equal("Show yourself!", Said);

        // Commands load a map; Hauser, unseen behind the player, warps into the custom trigger that unloads it
        Enter(50f);
        Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Attic").isLoaded);
        // Facing yaw 270 at x 40 puts Hauser, far off at x 100, behind the player.
        Enter(40f, 270f);
        Assert.Equal(Hauser.ProgressionStates.Chasing, hauser.progressionStates);
        Assert.InRange(hauser.transform.position.x, 29f, 31f);
        // One more frame lets the x 30 trigger run its commands for Hauser, saving progress and
        // unloading Attic.
        Host.Step();
        Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Attic").isLoaded);

        // The loophole takes the player to the loophole map
        Enter(-2f, 90f, 20f);
        Assert.Equal(2, ProgressionManager.loopholesUsed);
        Host.Run(2.1f);
        Assert.True(player.loopholeVFX.enabled && player.loopholeVFX.intensity >= 1f);
        Assert.Equal("LoopholeMap", ActiveScene);
    }
}
