using System;

namespace EVDEVAN.Protocol.Listeners
{
    /// <summary>
    /// The private pool of worker threads a listener may be given for its socket I/O: so many
    /// threads for each processor, under a name for the trace.
    /// </summary>
    public class TaskDirectedThreadPool
    {
        private readonly string tdtp_name;
        private readonly long tdtp_thread_count;

        private TaskDirectedThreadPool(string name, long threadCount)
        {
            tdtp_name = name;
            tdtp_thread_count = threadCount;
        }

        public static TaskDirectedThreadPool TaskDirectedThreadPoolCreate(string name, long threadsPerProcessor)
        {
            return new TaskDirectedThreadPool(name, threadsPerProcessor * Environment.ProcessorCount);
        }

        public override string ToString()
        {
            return tdtp_name + " (" + tdtp_thread_count + " threads)";
        }
    }
}
