using System;
using EVDEVAN.Core.Net;
using EVDEVAN.Core.Queue;

namespace EVDEVAN.Protocol
{
    /// <summary>
    /// The session a parser and an assembler work for (a protocol adapter user): it takes the
    /// messages the parser hands up, holds the channel state, and sends what the assembler built.
    /// The program using this library implements it.
    /// </summary>
    public interface IPAUser
    {
        AssemblerBase Assembler { get; }
        ParserBase Parser { get; }
        /// <summary>Messages are passed through to a client rather than processed here.</summary>
        bool PassingThrough { get; }
        bool ReceiveIsPaused { get; }
        NetEnums.SocketChannelState State { get; }

        void FireStateChange(NetEnums.SocketChannelState new_state, Exception ex);
        /// <summary>
        /// Hands a parsed message up; true when the parser must stop parsing for now.
        /// </summary>
        bool PassMessageIn(QSBDeque the_message);
        void RestartReceive();
        /// <summary>Completes the frame the assembler built (FixUp) and sends it.</summary>
        void SendToHost();
    }

    public enum IPAUserExceptionSeverity
    {
        Debug,
        Warn,
        Fatal,
        Panic
    }

    /// <summary>
    /// A failure in an IPAUser's processing, with how gravely the parser must log it.
    /// </summary>
    public class IPAUserException : ApplicationException
    {
        private readonly IPAUserExceptionSeverity ipaue_severity;

        public IPAUserException(string message, IPAUserExceptionSeverity severity) : base(message)
        {
            ipaue_severity = severity;
        }

        public IPAUserExceptionSeverity Severity
        {
            get { return ipaue_severity; }
        }
    }

    /// <summary>
    /// A protocol rule broken by the peer; Bytes holds what was received, when given.
    /// </summary>
    public class ProtocolException : ApplicationException
    {
        private readonly byte[] pe_bytes;

        public ProtocolException(string message) : base(message)
        {
        }

        public ProtocolException(string message, byte[] the_bytes) : base(message)
        {
            pe_bytes = the_bytes;
        }

        public byte[] Bytes
        {
            get { return pe_bytes; }
        }
    }
}
