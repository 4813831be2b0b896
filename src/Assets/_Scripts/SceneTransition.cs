/*
 * When its scene starts, it either shows the text of the transition held in the static
 * currentTransition and loads that transition's next scene after the text's read time, or, with
 * none set, loads the scene whose name was saved under "Transition". Emitter writes that name as a
 * "Scene" branch, and ILoadable.Load reads it back into nextScene, which MapManager.Load then
 * uses. currentTransition must be set before the scene starts and is cleared once used.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class SceneTransition : MonoBehaviour, ILoadable
{
    public class Emitter : ISavable
    {
        private string transitionName;

        public Emitter(string transitionName)
        {
            this.transitionName = transitionName;
        }

        bool ISavable.Save(out SaveTree tree, out string name)
        {
            tree = new SaveTree();
            name = "Transition";
            tree.AddBranch(new SaveTreeBranch("Scene", transitionName));
            return true;
        }
    }

    public static SceneTransitionObject currentTransition;

    public TextMeshProUGUI textDisplay;

    private string nextScene;

    private void Start()
    {
        if (currentTransition != null)
        {
            // Transition_Lore: show the transition's text before going on
            textDisplay.text = currentTransition.text;
            nextScene = currentTransition.nextScene;
            currentTransition = null;
            StartCoroutine(ShowText());
        }
        else
        {
            // Transition: go on to the scene that was saved by name
            SaveManager.Load(this, "Transition", "", false);
            MapManager.Load(nextScene);
        }
    }

    private IEnumerator ShowText()
    {
        yield return new WaitForSeconds(DialogueManager.CalculateReadTime(textDisplay.text));
        MapManager.Load(nextScene);
    }

    void ILoadable.Load(in SaveTree tree)
    {
        if (tree.GetBranch("Scene", out SaveTreeBranch sceneBranch))
        {
            nextScene = (string)sceneBranch.value;
        }
    }
}
