using Newtonsoft.Json;

namespace System
{
    public static class ObjectDeepCopyExtensions
    {
        /// <summary>
        /// A copy of the object that shares no reference with it; values and strings are returned as they are.
        /// </summary>
        public static T DeepCopy<T>(this T source)
        {
            if (source is null || source is string || source.GetType().IsValueType)
                return source;

            return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(source), source.GetType())!;
        }
    }
}
