using System;
using System.Reflection;

namespace DRARAVAN.Reflection
{
    /// <summary>
    /// Start-up of the program's assembly: the program's folder becomes the working folder, so
    /// Content and the settings beside the program are found from wherever it is started.
    /// </summary>
    public static class CommonAssembly
    {
        public static Assembly Assembly;

        public static void Initalize()
        {
            Assembly = Assembly.GetEntryAssembly();
            Environment.CurrentDirectory = AppContext.BaseDirectory;
        }
    }
}
