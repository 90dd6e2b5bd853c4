/*
 * Calls Unity's internal UnityEngine.NoAllocHelpers.ExtractArrayFromList through reflection. The
 * method is looked up once, when the class is first used, and invoked on every Extract call.
 */
using System.Collections.Generic;
using System.Reflection;

namespace PeldaTo
{
    public static class NoAllocHelpers
    {
        private static readonly MethodInfo s_extractArrayFromList = Assembly.Load("UnityEngine").GetType("UnityEngine.NoAllocHelpers").GetMethod("ExtractArrayFromList", BindingFlags.Static | BindingFlags.Public);

        public static T[] Extract<T>(List<T> list)
        {
            return (T[]) s_extractArrayFromList.Invoke(null, new object[] {list});
        }
    }
}
