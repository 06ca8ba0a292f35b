/*
 * Exposes a static Initialize method whose body does nothing when called.
 */
namespace RuntimeSupport
{
    internal class StartupHook
    {
        internal static void Initialize() { }

        static bool initialized;
    }
}
