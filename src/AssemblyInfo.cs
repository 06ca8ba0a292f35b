namespace Swap_Configuration
{
    /// <summary>
    /// Version of this build, shown in the window title and stored with each test plan.
    /// </summary>
    internal static class AssemblyInfo
    {
        public static string Version
        {
            get { return typeof(AssemblyInfo).Assembly.GetName().Version.ToString(); }
        }
    }
}
