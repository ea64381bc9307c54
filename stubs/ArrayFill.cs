// Stand-in for Array.Fill, which .NET has and .NET Framework 4.8 has not (the Polyfill package
// does not give it). It sets every element of the array to the value.
namespace System
{
    public static class ArrayFillExtensions
    {
        extension(Array)
        {
            public static void Fill<T>(T[] array, T value)
            {
                for (int i = 0; i < array.Length; i++)
                    array[i] = value;
            }
        }
    }
}
