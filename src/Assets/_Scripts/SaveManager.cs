using System.Xml;
using System.Collections.Generic;
using System.Globalization;

public class SaveBuffer
{
    public string name;

    public List<XmlDocument> documents;

    public SaveBuffer(string name)
    {
        this.name = name;
        documents = new List<XmlDocument>();
    }
}

public class SavePreset
{
    public string name;
    public ISavable[] savables;
    public string[] buffers;

    public SavePreset() { }
}

public interface ISavable
{
    bool Save(out SaveTree tree, out string name);
}

public interface ILoadable
{
    void Load(in SaveTree tree);
}

public class SaveTreeBranch
{
    public string name;
    public object value;

    List<SaveTreeBranch> branches = new List<SaveTreeBranch>();

    public SaveTreeBranch(string name, object value)
    {
        this.name = name;
        this.value = value;
    }

    public SaveTreeBranch AddBranch(SaveTreeBranch branch)
    {
        branches.Add(branch);
        return branch;
    }

    public bool GetBranch(string name, out SaveTreeBranch branch)
    {
        branch = branches.Find(x => x.name == name);
        return branch != null;
    }

    public IEnumerable<SaveTreeBranch> GetBranches()
    {
        return branches;
    }
}

public class SaveTree : SaveTreeBranch
{
    public SaveTree() : base("SaveTree", null) { }
}

public static class SaveManager
{
    const string saveFolder = "Save";

    static string GetPath(string name, string buffer)
    {
        return System.IO.Path.Combine(saveFolder, buffer, name + ".xml");
    }

    public static void Save(ISavable savable, string buffer = "")
    {
        if (!savable.Save(out SaveTree tree, out string name)) return;

        XmlDocument document = new XmlDocument();
        document.AppendChild(WriteBranch(document, tree));

        string path = GetPath(name, buffer);
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
        document.Save(path);
    }

    public static void Load(ILoadable loadable, string name, string buffer, bool warnIfMissing)
    {
        string path = GetPath(name, buffer);
        if (!System.IO.File.Exists(path))
        {
            if (warnIfMissing) UnityEngine.Debug.LogWarning($"Save \"{path}\" does not exist!");
            return;
        }

        XmlDocument document = new XmlDocument();
        document.Load(path);

        SaveTree tree = new SaveTree();
        ReadBranches(document.DocumentElement, tree);
        loadable.Load(tree);
    }

    // Deletes every save but the one named
    public static void Clear(string name)
    {
        if (!System.IO.Directory.Exists(saveFolder)) return;

        foreach (string file in System.IO.Directory.GetFiles(saveFolder, "*", System.IO.SearchOption.AllDirectories))
        {
            if (file != GetPath(name, "")) System.IO.File.Delete(file);
        }
    }

    static XmlElement WriteBranch(XmlDocument document, SaveTreeBranch branch)
    {
        XmlElement element = document.CreateElement("Branch");
        element.SetAttribute("name", branch.name);
        if (branch.value != null)
        {
            // The type is kept so that a loader can cast the value back
            element.SetAttribute("type", branch.value.GetType().FullName);
            element.SetAttribute("value", System.Convert.ToString(branch.value, CultureInfo.InvariantCulture));
        }
        foreach (SaveTreeBranch child in branch.GetBranches())
        {
            element.AppendChild(WriteBranch(document, child));
        }
        return element;
    }

    static void ReadBranches(XmlElement element, SaveTreeBranch branch)
    {
        foreach (XmlElement childElement in element.ChildNodes)
        {
            object value = null;
            if (childElement.HasAttribute("type"))
            {
                value = System.Convert.ChangeType(childElement.GetAttribute("value"), System.Type.GetType(childElement.GetAttribute("type")), CultureInfo.InvariantCulture);
            }
            ReadBranches(childElement, branch.AddBranch(new SaveTreeBranch(childElement.GetAttribute("name"), value)));
        }
    }
}
