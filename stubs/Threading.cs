// Stand-in for the console's Thread.SetProcessorAffinity: on a desktop the operating system
// places threads, so the call leaves the thread where it is.
using System.Threading;

namespace System.Threading
{
    public static class ProcessorAffinityExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, int[] hardwareThreads)
        {
        }
    }
}
