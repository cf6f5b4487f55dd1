using EVDEVAN.Core.Queue;

namespace EVDEVAN.Protocol.Emulation.T27
{
    /// <summary>
    /// A station reached over telnet.
    /// </summary>
    public interface ITelnetStation : IStation
    {
    }

    /// <summary>
    /// The T27 station's parser: TP0 framing; no T27 message handling of its own.
    /// </summary>
    public class T27Parser : TP0Parser
    {
        public T27Parser(IPAUser the_calling_user, QSBDeque the_deque) : base(the_calling_user, the_deque)
        {
        }
    }

    /// <summary>
    /// The T27 station's assembler: TP0 framing; no T27 message building of its own.
    /// </summary>
    public class T27Assembler : TP0Assembler
    {
        public T27Assembler(IPAUser the_calling_user, QSBDeque the_deque) : base(the_calling_user, the_deque)
        {
        }
    }
}
