// Stand-in for the obfuscator's runtime (GSafeObfuscate.Runtime), which is not part of this
// source. The program's hidden strings stay hidden: Get returns a placeholder built from the id
// alone, the same for the same id and different for different ids. Nothing is decoded.
namespace GSafeObfuscate.Runtime
{
    public static class StringDecryptor
    {
        public static string Get(int id)
        {
            return "#" + id;
        }
    }
}
