/// <summary>
/// A float that also keeps the value it was constructed with.
/// </summary>
[System.Serializable]
public class ResettableFloat
{
    public float initialValue;
    public float value;

    public ResettableFloat(float value)
    {
        initialValue = this.value = value;
    }
}
