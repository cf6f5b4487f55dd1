/*
 * Holds the T27 header size, 36, for use inside this assembly.
 */
using System;

namespace EVDEVAN.Protocol.Emulation.T27
{
    public class T27Definitions
    {
        internal static readonly Int32 t27_header_size = 36;
        private T27Definitions()
        {}
    }
}
