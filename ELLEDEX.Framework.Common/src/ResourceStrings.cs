// The library's hidden string table is not part of this source, so this gives no text for any
// id: callers fall back to the key alone and to .NET's default exception message. No table,
// decoder or text belongs here.
namespace ELLEDEX.Framework.Common
{
    internal static class ResourceStrings
    {
        public static string GetString(int id)
        {
            return null;
        }
    }
}
