using System.Xml;
using System.Collections.Generic;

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
