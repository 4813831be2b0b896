/*
 * Turns the SaveTree from an ISavable into an XML file under the Save folder, and reads such a
 * file back into a SaveTree that it hands to an ILoadable. Each branch becomes a Branch element
 * with its name and, when it has a value, the value's type name and text; child branches nest as
 * child elements. A file is named after the name the savable returns and sits in an optional
 * buffer subfolder.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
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

    /// <summary>
    /// Private; children are added through AddBranch and read through GetBranch or GetBranches.
    /// </summary>
    List<SaveTreeBranch> branches = new List<SaveTreeBranch>();

    public SaveTreeBranch(string name, object value)
    {
        this.name = name;
        this.value = value;
    }

    public SaveTreeBranch AddBranch(SaveTreeBranch branch)
    {
        branches.Add(branch);
        // Returning the added branch lets a caller build a nested group in one expression.
        return branch;
    }

    public bool GetBranch(string name, out SaveTreeBranch branch)
    {
        // Returns the first child with that name; duplicate names are kept, and GetBranches yields
        // all of them.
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
    /// <summary>
    /// The root's name and null value are written to the document element but skipped on read,
    /// because ReadBranches starts at its children.
    /// </summary>
    public SaveTree() : base("SaveTree", null) { }
}

public static class SaveManager
{
    const string saveFolder = "Save";

    static string GetPath(string name, string buffer)
    {
        // Path.Combine drops an empty buffer, so Map with no buffer gives Save/Map.xml and Map
        // with buffer Slot gives Save/Slot/Map.xml, relative to the working directory.
        return System.IO.Path.Combine(saveFolder, buffer, name + ".xml");
    }

    public static void Save(ISavable savable, string buffer = "")
    {
        if (!savable.Save(out SaveTree tree, out string name)) return;

        XmlDocument document = new XmlDocument();
        document.AppendChild(WriteBranch(document, tree));

        string path = GetPath(name, buffer);
        // Creates the buffer folder when needed; an existing file is overwritten.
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
            // Only the exact path of the named save in the root folder is kept, so
            // Clear("Settings") still deletes a Settings.xml inside a buffer folder; the folders
            // themselves stay.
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
            // A value that can't be converted to text, such as a vector, is written as XML
            System.IO.StringWriter value = new System.IO.StringWriter();
            // InvariantCulture keeps numbers the same in every locale: 12.5f is written as 12.5,
            // never as 12,5.
            if (branch.value is System.IConvertible) value.Write(System.Convert.ToString(branch.value, CultureInfo.InvariantCulture));
            else new XmlSerializer(branch.value.GetType()).Serialize(value, branch.value);
            element.SetAttribute("value", value.ToString());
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
                // The type may be the engine's or the game's, so every loaded assembly is asked for it
                System.Type type = System.AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetType(childElement.GetAttribute("type"))).First(x => x != null);
                string text = childElement.GetAttribute("value");
                // Enums are tested first because Convert.ChangeType can't make an enum from text;
                // Enum.Parse reads the name that Convert.ToString wrote.
                value = type.IsEnum ? System.Enum.Parse(type, text)
                    : typeof(System.IConvertible).IsAssignableFrom(type) ? System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture)
                    : new XmlSerializer(type).Deserialize(new System.IO.StringReader(text));
            }
            // The new branch is added before the recursion, so each element's children fill the
            // branch made for that element.
            ReadBranches(childElement, branch.AddBranch(new SaveTreeBranch(childElement.GetAttribute("name"), value)));
        }
    }
}
