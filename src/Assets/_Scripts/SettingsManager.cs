/*
 * Holds the look sensitivity in a static field shared by every instance. SetSensitivity changes it
 * and saves it at once as a "Sensitivity" branch under "Settings", and Load restores it, keeping
 * the current value when the branch is absent.
 */
using UnityEngine;

public class SettingsManager : MonoBehaviour, ISavable, ILoadable
{
    // The look sensitivity that the player's mouse and stick input is multiplied by
    public static float sensitivity = 1f;

    public void SetSensitivity(float value)
    {
        sensitivity = value;
        SaveManager.Save(this, "");
    }

    bool ISavable.Save(out SaveTree tree, out string name)
    {
        tree = new SaveTree();
        name = "Settings";
        tree.AddBranch(new SaveTreeBranch("Sensitivity", sensitivity));
        return true;
    }

    void ILoadable.Load(in SaveTree tree)
    {
        if (tree.GetBranch("Sensitivity", out SaveTreeBranch sensitivityBranch))
        {
            sensitivity = (float)sensitivityBranch.value;
        }
    }
}
