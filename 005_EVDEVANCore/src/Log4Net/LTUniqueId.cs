using System.Threading;

namespace EVDEVAN.Core.Log4Net
{
    /// <summary>
    /// An object that names itself in the trace with an id unique within the process.
    /// </summary>
    public interface ILTUniqueId
    {
        void CreateLTUniqueId();
    }

    /// <summary>
    /// Base of the classes that trace themselves: ToString gives the unique id.
    /// </summary>
    public abstract class LTUniqueId : ILTUniqueId
    {
        private static long ltuid_counter;

        private string ltuid_id_string;

        protected LTUniqueId()
        {
            CreateLTUniqueId();
        }

        public void CreateLTUniqueId()
        {
            ltuid_id_string = CreateLTUniqueId(this);
        }

        /// <summary>
        /// Gives the object an id made of its type name and a process-wide sequence number, e.g. "License#12".
        /// </summary>
        public static string CreateLTUniqueId(object target)
        {
            return target.GetType().Name + "#" + Interlocked.Increment(ref ltuid_counter);
        }

        public override string ToString()
        {
            return ltuid_id_string;
        }
    }
}
