using UnityEngine;

// Shows a scene-name string field as a scene picker in the editor
public class ScenePickerAttribute : PropertyAttribute
{
    public bool fullPath;

    public ScenePickerAttribute(bool fullPath)
    {
        this.fullPath = fullPath;
    }
}
