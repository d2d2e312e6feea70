/*
 * Marks a Client method as the handler for a 32-bit message code. Used several times on one
 * method, it registers that method under each code.
 */
using System;

namespace WorldServer.Network
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class HandlesPacket : Attribute
    {
        private uint PrivateHeader;

        /* This is the only constructor the class should have. */
        public HandlesPacket(uint Header)
        {
            PrivateHeader = Header;
        }

        public UInt32 Header
        {
            get
            {
                return PrivateHeader;
            }
        }
    }
}
