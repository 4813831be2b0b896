using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;

public class NpcCourtyardToLibraryTests : GameTest
{
    public NpcCourtyardToLibraryTests() => Restart();

    [Fact]
    public void J28_CourtyardAndTrashyard()
    {
        // The trashyard: the trash collector drops from the pile, and the toilet patient waits for his watch
        ProgressionManager.toiletPatientHasWater = true;
        Load("Trashyard");
        PlayerController player = Find<PlayerController>();
        TrashCollector collector = Find<TrashCollector>();
        ToiletPatient_Yard patient = Find<ToiletPatient_Yard>();
        Trashcan trashcan = Find<Trashcan>();
        collector.Drop();
        collector.HitGround();
        collector.Idle();
        Host.Run(1.5f);
        Assert.Equal(TrashCollector.ProgressionStates.Asking1, collector.progressionStates);

        Talk(player, patient);
        Assert.Equal("Didn't expect me to be here, did you?", Line());
        RunOut();
        Talk(player, collector);
        Assert.Equal("Hnnggghhh", Line());
        RunOut();
        Interact(player, trashcan.transform.position);
        Assert.True(player.HasItem(GeneralPickup.PickupType.Trash));
        Talk(player, collector);
        Host.Run(5f);
        Assert.Equal("Oh yea, this is the shit!", Line());
        RunOut();
        Host.Run(6f);
        Assert.Equal("Would you look at that!", Line());
        Interact(player, collector.pocketWatch.transform.position);
        Assert.True(player.HasItem(GeneralPickup.PickupType.PocketWatch));
        Assert.Equal("Give Pocket Watch", ((IInteractable)patient).Prompt);
        Talk(player, patient);
        Assert.Equal("You found the watch!", Line());
        RunOut();

        // With the watch given, a trash tells the stories in order, one a visit
        string[] stories = { "Back for more, are ya?", "Ah, delightful!" };
        for (int i = 0; i < 2; i++)
        {
            if (i > 0)
            {
                Restart();
                Load("Trashyard");
                (player, collector, trashcan) = (Find<PlayerController>(), Find<TrashCollector>(), Find<Trashcan>());
            }
            Assert.True(ProgressionManager.toiletPatientHasWatch);
            Interact(player, trashcan.transform.position);
            Talk(player, collector);
            Host.Run(5f);
            Assert.Equal(stories[i], Line());
            RunOut();
            Assert.Equal(i + 1, ProgressionManager.trashCollectorOptionalDialogue);
        }
        Assert.True(Saved("HasWatch"));

        // The courtyard: the price, the key, then trash; glass is refused, the others take him to the ladder
        foreach (bool wanted in new[] { false, true })
        {
            File.Delete("Save/Progression.xml");
            Restart();
            Load("Courtyard");
            player = Find<PlayerController>();
            TrashCollector_Courtyard courtyard = Find<TrashCollector_Courtyard>();
            Talk(player, courtyard);
            Assert.Equal("Oh, it's you again.", Line());
            RunOut();
            Talk(player, courtyard);
            Assert.Equal("He, I knew you couldn't resist.", Line());
            RunOut();
            Interact(player, courtyard.keyInHand.transform.position);
            Assert.True(courtyard.keyInHand.GetComponent<Key>().obtained);
            if (!wanted)
            {
                Interact(player, Bins[2]);
                Talk(player, courtyard);
                Assert.Equal("That... is straight up glass?!", Line());
                RunOut();
                Assert.False(player.HasItem(GeneralPickup.PickupType.Trash));
                Assert.True(SteamUserStats.GetAchievement("CRUNCHY_WITH_A_SLICY_AFTERTASTE", out bool crunchy) && crunchy);
            }
            Interact(player, Bins[(int)courtyard.wantedTrash ^ (wanted ? 0 : 1)]);
            Talk(player, courtyard);
            Assert.Equal(wanted ? "Oh yea, this is it!" : "Hm, not quite what I requested, but I appreciate the effort.", Line());
            RunOut();

            // He walks to the ladder, the player climbs up and takes the meds
            Host.Run(3f);
            Assert.Equal(TrashCollector_Courtyard.ProgressionStates.Waiting4, courtyard.progressionStates);
            Keyboard.current.wKey.Press();
            Host.Run(1.4f);
            Keyboard.current.wKey.Release();
            Talk(player, courtyard);
            Host.Run(5f);
            Assert.Equal("Good luck!", Line());
            Interact(player, new Vector3(0f, .5f, 16f));
            Host.Step();
            Assert.Equal(wanted, courtyard == null);
            Assert.Equal(wanted, Saved("IsAlive"));
            Assert.True(Saved("PlayerHasMeds1"));
        }
    }

    [Fact]
    public void J29_Bathhouse()
    {
        // Wolfram welcomes the player, who undresses at the locker and hears of the showers
        ProgressionManager.toiletPatientHasWatch = true;
        Load("Bathhouse");
        PlayerController player = Find<PlayerController>();
        Wolfram wolfram = Find<Wolfram>();
        PatientSwimmer swimmer = Find<PatientSwimmer>();
        ToiletPatient_Bathhouse toiletPatient = Find<ToiletPatient_Bathhouse>();
        Talk(player, wolfram);
        Assert.Equal("Good day!", Line());
        RunOut();
        Assert.True(wolfram.changingRoomDoors[0].isInteractable);
        Interact(player, new Vector3(-2.5f, 1f, 0f));
        Assert.False(player.canMove);
        Host.Run(1.5f);
        Assert.True(player.canMove && wolfram.changingRoomExitDoors[0].isInteractable);
        Talk(player, wolfram);
        Assert.Equal("Alright, welcome to today's aqua therapy session, everybody!", Line());
        RunOut();

        // The patient showers and waits at the pool hall; the player showers; Wolfram goes to report
        Assert.Equal(PatientSwimmer.ProgressionStates.GoingToShower, swimmer.progressionStates);
        Until(() => swimmer.progressionStates == PatientSwimmer.ProgressionStates.Waiting2);
        Assert.Equal(20f, swimmer.transform.position.z, 0);
        Interact(player, new Vector3(0f, 1f, -2.5f));
        Talk(player, wolfram);
        Assert.Equal("What?", Line());
        RunOut();
        Until(() => wolfram.progressionStates == Wolfram.ProgressionStates.Reporting);
        Assert.False(wolfram.reportRoomDoor.locked);

        // The toilet patient runs to the pool and gives his thanks
        toiletPatient.RunAway();
        Until(() => toiletPatient.progressionStates == ToiletPatient_Bathhouse.ProgressionStates.Waiting2);
        Talk(player, toiletPatient);
        Assert.Equal("You made it!", Line());
        Assert.True(Saved("InPool"));
        RunOut();
        Assert.True(SteamUserStats.GetAchievement("THE_FINAL_DUMP", out bool dump) && dump);

        // The warp: the patients are gone and Wolfram hunts the player down
        wolfram.Warp();
        wolfram.WarpPlayerMonologue();
        Host.Step();
        Assert.Equal("What... was that?", Line());
        wolfram.WarpComplete();
        Until(() => wolfram.progressionStates == Wolfram.ProgressionStates.Overwhelm_Shower);
        Assert.True(swimmer == null);
        Caught(player, "WolframCatch", wolfram, "Bathhouse_Shower");

        // Wolfram in the showers flees, bonks on the pipe twice and has a valve turned each time: the water drains
        (player, WolframShower shower) = (Find<PlayerController>(), Find<WolframShower>());
        shower.Activate();
        Until(() => shower.state == WolframShower.States.Bonked);
        Talk(player, shower);
        Assert.False(player.canMove);
        Host.Run(1f);
        shower.StopTurning();
        shower.CrawlOff();
        Host.Step();
        Assert.Equal("It's water outflow has decreased!", Line());
        Until(() => shower.state == WolframShower.States.Bonked);
        Keyboard.current.wKey.Press();
        Host.Run(.3f);
        Keyboard.current.wKey.Release();
        Talk(player, shower);
        shower.StopTurning();
        Host.Step();
        Assert.Equal("That did it!", Line());
        Host.Run(8.5f);
        Assert.False(shower.exitDoor.locked);
        Assert.Equal(-2f, shower.water.position.y, 1);

        // Without the watch given, no toilet patient; walking away from Wolfram twice: warned, then caught to detention
        File.Delete("Save/Progression.xml");
        Restart();
        Load("Bathhouse");
        (player, wolfram) = (Find<PlayerController>(), Find<Wolfram>());
        Assert.True(Find<ToiletPatient_Bathhouse>() == null);
        Talk(player, wolfram);
        RunOut();
        Interact(player, new Vector3(-2.5f, 1f, 0f));
        Host.Run(1.5f);
        Talk(player, wolfram);
        Keyboard.current.sKey.Press();
        Until(() => Line() == "What do you think you're doing?");
        Until(() => wolfram.progressionStates == Wolfram.ProgressionStates.Overwhelm_Detention);
        Keyboard.current.sKey.Release();
        Caught(player, "WolframCatch", wolfram, "PrisonBlock");

        // Hunted without a shower: caught to the cleaner, who catches too, and slips on the soap
        Restart();
        Load("Bathhouse");
        (player, wolfram) = (Find<PlayerController>(), Find<Wolfram>());
        wolfram.Warp();
        wolfram.WarpComplete();
        Until(() => wolfram.progressionStates == Wolfram.ProgressionStates.Overwhelm_NoShower);
        Caught(player, "WolframCatch", wolfram, "Bathhouse_Cleaner");
        (player, WolframCleaner cleaner) = (Find<PlayerController>(), Find<WolframCleaner>());
        cleaner.GoAfterPlayer();
        Until(() => cleaner.state == WolframCleaner.States.Overwhelming);
        Caught(player, "CleanerCatch", cleaner, "Bathhouse_Cleaner");
        Assert.True(cleaner == null);
        (player, cleaner) = (Find<PlayerController>(), Find<WolframCleaner>());
        Interact(player, new Vector3(-2.5f, .5f, 0f));
        Assert.Equal("Hm... could be useful.", Line());
        Interact(player, new Vector3(0f, .5f, 4f));
        Interact(player, new Vector3(2.5f, 1f, 0f));
        Assert.Equal("This should make the floor nice and slippery!", Line());
        cleaner.GoAfterPlayer();
        Until(() => cleaner.state == WolframCleaner.States.Dead);
        Assert.True(cleaner.exitKey.activeSelf);
    }

    [Fact]
    public void J30_LibraryAndAttic()
    {
        // Hauser lets the player look around on one condition; Dokhu asks for Gregory, and takes the crown on his birthday
        ProgressionManager.crownWasObtained = true;
        Load("Attic");
        (PlayerController player, Hauser hauser, Dokhu dokhu) = (Find<PlayerController>(), Find<Hauser>(), Find<Dokhu>());
        Talk(player, hauser);
        Assert.Equal("What? Another one?", Line());
        RunOut();
        Assert.False(hauser.atticBarrier.activeSelf);
        Talk(player, dokhu);
        Until(() => Line().Contains("Gregory"));
        RunOut();
        Assert.False(dokhu.CanInteract);
        Find<ProgressionManager>().LearnDokhusBirthday();
        Assert.Equal("Give Paper Crown", dokhu.Prompt);
        Talk(player, dokhu);
        RunOut();
        Assert.True(dokhu.crown.activeSelf && !dokhu.hat.activeSelf && Saved("HasCrown"));

        // The gift on the desk, the attic key taken, Gregory found and given to Dokhu
        hauser.Encounter2();
        Host.Step();
        Assert.Equal("You really like snooping around other peoples belongings, don't you?", Line());
        Interact(player, new Vector3(-2.5f, .5f, 0f));
        Assert.Equal("I mean, he said not to take anything but...", Line());
        Interact(player, new Vector3(-2f, .5f, 2f));
        Assert.Equal("What a huge lad!", Line());
        dokhu.PlayerExitAttic();
        Assert.Equal("Give Teddy Bear", dokhu.Prompt);
        Talk(player, dokhu);
        Host.Run(2f);
        Assert.Equal("Gregory!", Line());
        Assert.True(Saved("HasGregory"));
        RunOut();

        // Unseen, Hauser warps ahead of the player, chases and catches him: the transition to the library
        LookAt(player, new Vector3(0f, 1f, 6f));
        Keyboard.current.wKey.Press();
        Until(() => hauser.progressionStates == Hauser.ProgressionStates.Chasing);
        Keyboard.current.wKey.Release();
        Until(() => hauser.progressionStates == Hauser.ProgressionStates.Overwhelming);
        Assert.True(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("HauserCatch"));
        Until(() => ActiveScene == "Transition_Lore");
        Until(() => ActiveScene == "HausersLibrary");

        // Dokhu in the library walks off to the pedestal and tells of it
        (player, Dokhu_Library library) = (Find<PlayerController>(), Find<Dokhu_Library>());
        Assert.True(library.crown.activeSelf);
        Talk(player, library);
        Assert.Equal("Good god, how did all this happen?", Line());
        RunOut();
        Until(() => library.progressionStates == Dokhu_Library.ProgressionStates.Waiting2);
        Talk(player, library);
        Assert.Equal("See that thing over there?", Line());
        RunOut();
        Assert.True(Saved("PedestalUnlocked"));
    }

    #region Scenes

    // The courtyard's bins of bio, plastic and glass trash
    static readonly Vector3[] Bins = { new Vector3(-2.5f, .5f, 0f), new Vector3(2.5f, .5f, 0f), new Vector3(0f, .5f, -2.5f) };

    static void Trashyard()
    {
        GameScenes.Base();
        TrashCollector collector = Npc<TrashCollector>(new Vector3(0f, 0f, 2.5f));
        collector.stoppingDistance = .5f;
        collector.patrolPoints = new[] { Point(collector.transform.position) };
        collector.trashPiles = new[] { Point(new Vector3(2.5f, 0f, 2.5f)) };
        collector.pocketWatch = Pickup(GeneralPickup.PickupType.PocketWatch, new Vector3(2f, .5f, 1f));
        collector.trashcans = new[] { Box<Trashcan>(new Vector3(0f, .5f, -2.5f)) };
        collector.trashcans[0].interactable = false;
        Npc<ToiletPatient_Yard>(new Vector3(-2.5f, 0f, 0f));
    }

    static void Courtyard()
    {
        GameScenes.Base();
        ProgressionManager progression = UnityEngine.Object.FindObjectOfType<ProgressionManager>();
        TrashCollector_Courtyard collector = Npc<TrashCollector_Courtyard>(new Vector3(0f, 0f, 2.5f));
        collector.stoppingDistance = .5f;
        collector.keyInHand = Box<Key>(new Vector3(0f, 1f, 1.7f)).gameObject;
        collector.keyInHand.AddComponent<MeshRenderer>();
        collector.keyInHand.SetActive(false);
        collector.keyInHand.GetComponent<Key>().onPickUp.AddListener(collector.WaitForTrash);
        UnityAction[] took = { collector.PlayerTookBioTrash, collector.PlayerTookPlasticTrash, collector.PlayerTookGlassTrash };
        for (int i = 0; i < 3; i++) Box<Trashcan>(Bins[i]).onTakeTrash.AddListener(took[i]);
        collector.ladderLocation = Point(new Vector3(0f, 0f, 10f));
        collector.feastingLocation = Point(Vector3.zero);
        collector.deathLocation = Point(new Vector3(5f, 0f, 5f));
        collector.ladderTrigger = Box<SmoothTeleportTrigger>(collector.ladderLocation.position);
        collector.ladderTrigger.GetComponent<BoxCollider>().isTrigger = true;
        collector.ladderTrigger.destination = Point(new Vector3(0f, 0f, 14f));
        collector.ladderTrigger.fader = GameScenes.Add<Image>("LadderFader");
        collector.ladderTrigger.onWarpEnd.AddListener(collector.PlayerHasClimbedUp);
        GeneralPickup meds = Box<GeneralPickup>(new Vector3(0f, .5f, 16f));
        meds.onPickUp.AddListener(progression.ObtainMeds1);
        meds.onPickUp.AddListener(collector.PlayerHasPickedUpMeds);
    }

    static void Bathhouse()
    {
        GameScenes.Base();
        Wolfram wolfram = Npc<Wolfram>(new Vector3(0f, 0f, 2.5f));
        wolfram.stoppingDistance = .5f;
        wolfram.changingRoomDoors = new[] { Door(new Vector3(-10f, 0f, 0f)) };
        wolfram.changingRoomExitDoors = new[] { Door(new Vector3(-10f, 0f, 5f)) };
        wolfram.changingRoomDoors[0].isInteractable = wolfram.changingRoomExitDoors[0].isInteractable = false;
        wolfram.reportRoomDoor = Door(new Vector3(10f, 0f, -10f), true);
        wolfram.poolHallDoor = Door(new Vector3(10f, 0f, 10f));
        wolfram.firstMeetingPosition = Point(new Vector3(2.5f, 0f, 0f));
        wolfram.reportPosition = Point(new Vector3(0f, 0f, -20f));
        wolfram.patrolPoints = new[] { Point(new Vector3(0f, 0f, -3f)) };
        Locker locker = Box<Locker>(new Vector3(-2.5f, 1f, 0f));
        locker.gameObject.AddComponent<AudioSource>().clip = GameScenes.Clip("Undress");
        locker.wolfram = wolfram;
        Shower(new Vector3(0f, 1f, -2.5f)).onInteractWorking.AddListener(wolfram.OnPlayerTakeShower);
        PatientSwimmer swimmer = Npc<PatientSwimmer>(new Vector3(-5f, 0f, 5f));
        swimmer.stoppingDistance = .5f;
        swimmer.shower = Shower(new Vector3(-10f, 1f, 10f));
        swimmer.shower.navmeshTarget = Point(new Vector3(-8f, 0f, 10f));
        swimmer.poolHallWaitingPosition = Point(new Vector3(0f, 0f, 20f));
        wolfram.patients = new[] { swimmer };
        Door poolDoor = Door(new Vector3(5f, 0f, 10f), true);
        ToiletPatient_Bathhouse toiletPatient = Npc<ToiletPatient_Bathhouse>(new Vector3(5f, 0f, 0f));
        toiletPatient.stoppingDistance = .5f;
        toiletPatient.poolDoor = poolDoor;
        toiletPatient.poolPosition = Point(new Vector3(5f, 0f, 20f));
        toiletPatient.inflatablePosition = Point(new Vector3(2.5f, 0f, 0f));
    }

    static void BathhouseCleaner()
    {
        GameScenes.Base();
        WolframCleaner cleaner = Npc<WolframCleaner>(new Vector3(0f, 0f, 20f));
        cleaner.patrolPoints = new[] { Point(new Vector3(0f, 0f, 40f)) };
        cleaner.exitKey.SetActive(false);
        SoapShowerTrigger soap = Fill(Box<SoapShowerTrigger>(new Vector3(0f, .5f, 4f)));
        soap.GetComponent<BoxCollider>().size = new Vector3(4f, 1f, 3f);
        soap.GetComponent<BoxCollider>().isTrigger = true;
        soap.wolframCleaner = cleaner;
        soap.soapOnGround.SetActive(false);
        soap.showers = new[] { Shower(new Vector3(2.5f, 1f, 0f)) };
        soap.showers[0].isWorking = false;
        soap.showers[0].onInteractNotWorking.AddListener(cleaner.PlayerTestShowers);
        soap.showers[0].onInteractNotWorking.AddListener(soap.TryBubble);
        GeneralPickup soapBar = Box<GeneralPickup>(new Vector3(-2.5f, .5f, 0f));
        soapBar.pickupType = GeneralPickup.PickupType.Key;
        soapBar.onPickUp.AddListener(cleaner.PlayerTakeSoap);
    }

    static void BathhouseShower()
    {
        PlayerController player = GameScenes.Base();
        player.transform.position = new Vector3(0f, 0f, 18f);
        player.transform.eulerAngles = new Vector3(0f, 180f, 0f);
        WolframShower wolfram = Npc<WolframShower>(new Vector3(0f, 0f, 33f));
        wolfram.stoppingDistance = 1f;
        wolfram.patrolPoints = new[] { Point(Vector3.zero), Point(new Vector3(0f, 0f, 35f)) };
        wolfram.leftValve = Point(Vector3.zero);
        wolfram.rightValve = Point(Vector3.zero);
        wolfram.water = Point(Vector3.up);
        wolfram.exitDoor = Door(new Vector3(0f, 0f, -10f), true);
        PipeBonkTrigger pipe = Box<PipeBonkTrigger>(new Vector3(0f, 2.2f, 15f));
        pipe.GetComponent<BoxCollider>().size = new Vector3(4f, 1f, 1f);
        pipe.GetComponent<BoxCollider>().isTrigger = true;
        pipe.wolframShower = wolfram;
    }

    static void Attic()
    {
        GameScenes.Base();
        Hauser hauser = Npc<Hauser>(new Vector3(0f, 0f, -2.5f));
        hauser.toLibrary = ScriptableObject.CreateInstance<SceneTransitionObject>();
        hauser.toLibrary.nextScene = "HausersLibrary";
        Key atticKey = Box<Key>(new Vector3(-2.5f, .5f, 0f));
        atticKey.gameObject.AddComponent<MeshRenderer>();
        atticKey.onPickUp.AddListener(hauser.PlayerTakeAtticKey);
        GeneralPickup gregory = Box<GeneralPickup>(new Vector3(-2f, .5f, 2f));
        gregory.pickupType = GeneralPickup.PickupType.Gregory;
        gregory.onPickUp.AddListener(hauser.PlayerTakeGregory);
        HauserTeleportTrigger warp = Box<HauserTeleportTrigger>(new Vector3(0f, 1f, 6f));
        warp.GetComponent<BoxCollider>().isTrigger = true;
        warp.destination = Point(new Vector3(0f, 0f, 12f));
        Dokhu dokhu = Npc<Dokhu>(new Vector3(2.5f, 0f, 0f));
        dokhu.crown.SetActive(false);
    }

    static void HausersLibrary()
    {
        GameScenes.Base();
        Dokhu_Library dokhu = Npc<Dokhu_Library>(new Vector3(0f, 0f, 2.5f));
        dokhu.currentPosition = Point(dokhu.transform.position);
        dokhu.pedestalPosition = Point(new Vector3(2.5f, 0f, 0f));
    }

    static void TransitionLore()
    {
        GameScenes.Managers();
        GameScenes.Add<SceneTransition>("Transition").textDisplay = GameScenes.Add<TextMeshProUGUI>("Lore");
    }

    #endregion

    #region Helpers

    /// <summary>
    /// A new run of the game with its statics truly reset: on .NET 10, GameTest.NewRun's TypeInitializer.Invoke
    /// runs no initializer again, so the statics (Manager instances, progression) would last from one run to the next
    /// </summary>
    static void Restart()
    {
        NewRun();
        foreach (Type type in typeof(Manager).Assembly.GetTypes())
        {
            if (type.IsGenericTypeDefinition || type.Name.StartsWith("<")) continue;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!field.IsLiteral && !field.IsInitOnly) field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
            if (type.TypeInitializer == null) continue;
            DynamicMethod initializer = new DynamicMethod("Initialize", null, Type.EmptyTypes, type.Module, true);
            initializer.GetILGenerator().Emit(OpCodes.Call, type.TypeInitializer);
            initializer.GetILGenerator().Emit(OpCodes.Ret);
            initializer.Invoke(null, null);
        }
        Host.Scenes["Trashyard"] = Trashyard;
        Host.Scenes["Courtyard"] = Courtyard;
        Host.Scenes["Bathhouse"] = Bathhouse;
        Host.Scenes["Bathhouse_Cleaner"] = BathhouseCleaner;
        Host.Scenes["Bathhouse_Shower"] = BathhouseShower;
        Host.Scenes["Attic"] = Attic;
        Host.Scenes["HausersLibrary"] = HausersLibrary;
        Host.Scenes["Transition_Lore"] = TransitionLore;
    }

    /// <summary>
    /// An NPC as its prefab holds it: standing on its feet, seeing everything, its clips, sources, effects and objects set
    /// </summary>
    static T Npc<T>(Vector3 position) where T : NPC
    {
        T npc = GameScenes.Character<T>(typeof(T).Name, position);
        npc.npcName = typeof(T).Name;
        npc.viewMask = ~0;
        npc.GetComponent<CharacterController>().center = Vector3.up;
        npc.head = Point(position + Vector3.up * 1.6f);
        npc.head.SetParent(npc.transform);
        Fill(npc);
        return npc;
    }

    static T Fill<T>(T component) where T : Component
    {
        foreach (FieldInfo field in component.GetType().GetFields())
        {
            if (field.GetValue(component) is UnityEngine.Object value && value != null) continue;
            Type type = field.FieldType;
            object filled = type == typeof(AudioClip) ? GameScenes.Clip(field.Name)
                : type == typeof(AudioClipCollectionObject) ? Clips(field.Name)
                : type == typeof(AudioSource) ? Source(component.transform)
                : type == typeof(ParticleSystem) ? GameScenes.Add<ParticleSystem>(field.Name, component.transform)
                : type == typeof(MeshRenderer) ? GameScenes.Add<MeshRenderer>(field.Name, component.transform)
                : type == typeof(PlayableDirector) ? GameScenes.Add<PlayableDirector>(field.Name, component.transform)
                : type == typeof(GameObject) ? new GameObject(field.Name)
                : null;
            if (filled != null) field.SetValue(component, filled);
        }
        return component;
    }

    static AudioClipCollectionObject Clips(string name)
    {
        AudioClipCollectionObject clips = ScriptableObject.CreateInstance<AudioClipCollectionObject>();
        clips.clips = new[] { GameScenes.Clip(name) };
        return clips;
    }

    static AudioSource Source(Transform parent)
    {
        AudioSource source = GameScenes.Add<AudioSource>("Source", parent);
        source.clip = GameScenes.Clip("Source");
        return source;
    }

    static Transform Point(Vector3 position)
    {
        Transform point = new GameObject("Point").transform;
        point.position = position;
        return point;
    }

    static T Box<T>(Vector3 position) where T : Component
    {
        T component = GameScenes.Add<T>(typeof(T).Name);
        component.transform.position = position;
        if (!component.GetComponent<BoxCollider>()) component.gameObject.AddComponent<BoxCollider>();
        return component;
    }

    static GameObject Pickup(GeneralPickup.PickupType type, Vector3 position)
    {
        GeneralPickup pickup = Box<GeneralPickup>(position);
        pickup.pickupType = type;
        pickup.gameObject.SetActive(false);
        return pickup.gameObject;
    }

    static bool Saved(string name) => File.ReadAllText("Save/Progression.xml").Contains($"name=\"{name}\" type=\"System.Boolean\" value=\"True\"");

    static Door Door(Vector3 position, bool locked = false)
    {
        Door door = Fill(GameScenes.Add<Door>("Door"));
        door.gameObject.AddComponent<AudioSource>();
        door.transform.position = position;
        door.locked = locked;
        return door;
    }

    static Shower Shower(Vector3 position) => Fill(Box<Shower>(position));

    /// <summary>
    /// Runs frames until the condition holds (at most a minute)
    /// </summary>
    static void Until(Func<bool> condition)
    {
        for (int i = 0; i < 3600 && !condition(); i++) Host.Step();
        Assert.True(condition());
    }

    /// <summary>
    /// The player was caught: the animation plays, and at its end the NPC loads the next scene
    /// </summary>
    static void Caught(PlayerController player, string animation, NPC npc, string scene)
    {
        Assert.True(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(animation));
        npc.NextScene();
        Host.Run(2.5f);
        Assert.Equal(scene, ActiveScene);
    }

    static void Talk(PlayerController player, NPC npc) => Interact(player, npc.transform.position + Vector3.up);

    static string Line() => Find<DialogueManager>().textDisplay.text;

    /// <summary>
    /// Lets the dialogue run out, line by line
    /// </summary>
    static void RunOut()
    {
        while (Find<DialogueManager>().IsQueueOccupied) Host.Step(.1f);
        Host.Step();
    }

    #endregion
}
