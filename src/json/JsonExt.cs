/*
 * Exposes three Json calls as extension methods on string and object, each passing its argument
 * straight through and returning Json's result.
 */
namespace MidaLia.json
{
    /// <summary>
    /// Json的扩展方法
    /// </summary>
    public static class JsonExt
    {
        public static T fromJson<T>(this string source)
        {
            return Json.fromJson<T>(source);
        }

        public static string toJson(this object obj)
        {
            return Json.toJson(obj);
        }

        public static string fromFile(this string path)
        {
            return Json.fromFile(path);
        }
    }
}
