using System.Reflection;
using Xunit;

// Windows Forms under Mono is not safe across threads: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArtStudio.Tests
{
    static class TestUtil
    {
        /// <summary>
        /// Calls a non-public instance method, as the window system or the form would.
        /// </summary>
        public static object Call(object target, string method, params object[] args)
        {
            for (System.Type t = target.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name == method && mi.GetParameters().Length == args.Length)
                        return mi.Invoke(target, args);
                }
            }
            throw new System.MissingMethodException(method);
        }
    }
}
