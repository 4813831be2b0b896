/*
 * An asset holding the next scene's name and the text SceneTransition shows first.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SceneTransition", menuName = "SceneTransition", order = 0)]
public class SceneTransitionObject : ScriptableObject
{
    [ScenePicker(false)]
    public string nextScene;
    [TextArea]
    public string text;
}
