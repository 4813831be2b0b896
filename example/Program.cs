// The start: does Unity's part for the game's first scenes. It loads the main menu, clicks Start Game as
// its button would, fires RandolphIntro's lines as the Intro timeline would, and prints each scene that
// loads and each line that the dialogue box shows, until OfficeArea loads.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

string shownScene = null;
string shownLine = null;

GameScenes.Register();
SceneManager.LoadScene("MainMenu");
Run(1f);

// The Start Game button
UnityEngine.Object.FindObjectOfType<MenuManager>().StartGame();
RunUntil("Intro");

// The Intro timeline: one line after another, then the end of the timeline
RandolphIntro randolph = UnityEngine.Object.FindObjectOfType<RandolphIntro>();
foreach (string line in randolph.lines)
{
    randolph.NextLine();
    Run(DialogueManager.CalculateReadTime(line) + 0.5f);
}
randolph.NextScene();
RunUntil("OfficeArea");

void Run(float seconds)
{
    for (float t = 0f; t < seconds; t += 1f / 60f)
    {
        Frame();
    }
}

void RunUntil(string scene)
{
    for (int frame = 0; frame < 6000 && SceneManager.GetActiveScene().name != scene; frame++)
    {
        Frame();
    }
}

void Frame()
{
    Host.Step();
    if (SceneManager.GetActiveScene().name != shownScene)
    {
        shownScene = SceneManager.GetActiveScene().name;
        Console.WriteLine($"[scene] {shownScene}");
    }

    DialogueManager dialogue = UnityEngine.Object.FindObjectOfType<DialogueManager>();
    string line = dialogue ? dialogue.textDisplay.text : string.Empty;
    if (line != shownLine && !string.IsNullOrEmpty(line))
    {
        Console.WriteLine($"[dialogue] {dialogue.nameDisplay.text}: {line}");
    }
    shownLine = line;
}
