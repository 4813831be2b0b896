using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class CoreTests : GameTest
{
    [Fact]
    public void J1_MainMenu()
    {
        Directory.CreateDirectory("Save");
        File.WriteAllText("Save/Map.xml", "<Branch name=\"SaveTree\" />");
        Load("MainMenu");
        MenuManager menu = Find<MenuManager>();
        Assert.True(menu.layers.Find(x => x.name == "Main").visuals.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Equal("The Heilwald Loophole V1.0", menu.versionDisplay.text);

        StringWriter log = new StringWriter();
        System.Console.SetOut(log);
        menu.SwitchToLayer("Credits");
        System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });
        Assert.Contains("MenuLayer \"Credits\" does not exist!", log.ToString());
        Assert.DoesNotContain(menu.layers, x => x.visuals.activeSelf);

        // Start Exploration: a new game with the saves but the settings cleared, in exploration mode
        menu.settingsManager.SetSensitivity(2f);
        menu.StartGameExploration();
        Assert.False(File.Exists("Save/Map.xml"));
        Assert.True(File.Exists("Save/Settings.xml"));
        Host.Run(3f);
        Assert.Equal("Intro", ActiveScene);
        Assert.Equal(1, ProgressionManager.gameMode);

        // In game, the menu is hidden until it is opened
        menu = Find<MenuManager>();
        Assert.DoesNotContain(menu.layers, x => x.visuals.activeSelf);
        menu.SwitchToLayerIfInGame(menu.inGameMenuLayer);
        Assert.True(menu.layers.Find(x => x.name == "InGame").visuals.activeSelf);
        menu.ExitMenu();
        Assert.DoesNotContain(menu.layers, x => x.visuals.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        Load("MainMenu");
        Find<MenuManager>().ContinueGame();
        Host.Run(3f);
        Assert.Equal("LoopholeMap", ActiveScene);
    }

    [Fact]
    public void J2_ProgressIsSavedAndLoaded()
    {
        // No save: the defaults stay, and the area is unlocked and saved
        Load("Sickward", GameScenes.Managers);
        Assert.Equal(new List<string> { "Sickward" }, ProgressionManager.unlockedAreas);
        Assert.Equal(0, ProgressionManager.gameMode);
        Assert.True(File.Exists("Save/Progression.xml"));

        Dictionary<FieldInfo, object> saved = new Dictionary<FieldInfo, object>();
        foreach (FieldInfo field in typeof(ProgressionManager).GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            object value = field.GetValue(null) switch
            {
                int => 21,
                float => 12.5f,
                bool b => !b,
                _ => null,
            };
            if (value == null) continue;
            field.SetValue(null, value);
            saved[field] = value;
        }
        ProgressionManager.Save();

        NewRun();
        Load("Cafeteria", GameScenes.Managers);
        foreach (var (field, value) in saved)
        {
            if (value is float f) Assert.Equal(f, (float)field.GetValue(null), 1);
            else Assert.Equal(value, field.GetValue(null));
        }
        Assert.Equal(new List<string> { "Sickward", "Cafeteria" }, ProgressionManager.unlockedAreas);
        Assert.Contains("Cafeteria", File.ReadAllText("Save/Progression.xml"));
    }
}
