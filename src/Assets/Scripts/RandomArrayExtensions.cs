/// <summary>
/// Returns a uniformly random element, and the array must be non-empty.
/// </summary>
public static class RandomArrayExtensions
{
    public static T GetRandom<T>(this T[] array)
    {
        return array[UnityEngine.Random.Range(0, array.Length)];
    }
}
