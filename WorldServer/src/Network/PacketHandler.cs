/*
 * Maps 32-bit message codes to Client methods and calls them. The constructor scans Client for
 * public instance methods that carry HandlesPacket and checks that each takes a single DataPacket.
 * It files each one in one of five tables of 65536 slots. The code's high 16 bits pick the table
 * (0x0000, 0x00FF, 0xF000, 0xFFFF, or a shared default for any other value) and the low 16 bits
 * pick the slot. HandleDataPacket splits the code the same way, finds the method and invokes it on
 * the given Client with the packet. Registration problems are collected and logged, not thrown.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

using Shared;

namespace WorldServer.Network
{
    public class PacketHandler
    {
        /// <summary>
        /// Reported when a handler's single parameter is not a DataPacket.
        /// </summary>
        public class ParameterTypeException : Exception
        {
            public ParameterTypeException(string Message) : base(Message) { }
        }

        /// <summary>
        /// Reported when a second handler claims a slot that is already filled.
        /// </summary>
        public class PacketRegisteredException : Exception
        {
            public PacketRegisteredException(string Message) : base(Message) { }
        }

        /* Have to do function calls with a proper first parameter. */
        public object[] Parameters = new object[1];

        /// <summary>
        /// Each key names the high half its table covers. OPDEFA serves every high half not listed,
        /// so different codes there can collide on their low half.
        /// </summary>
        private Dictionary<string, MethodInfo[]> Operations = new Dictionary<string, MethodInfo[]>();

        /* Constructor */
        public PacketHandler()
        {
            /* Allocates the maximum size for the opcode arrays. */
            Operations["OP0000"] = new MethodInfo[65536];
            Operations["OP00FF"] = new MethodInfo[65536];
            Operations["OPF000"] = new MethodInfo[65536];
            Operations["OPFFFF"] = new MethodInfo[65536];
            Operations["OPDEFA"] = new MethodInfo[65536];

            /* Set all to null for... tryout purposes. */
            for (int i = 0; i < 65536; i++)
            {
                Operations["OP0000"][i] = null;
                Operations["OP00FF"][i] = null;
                Operations["OPF000"][i] = null;
                Operations["OPFFFF"][i] = null;
                Operations["OPDEFA"][i] = null;
            }

            /* Create method list and log errors. */
            foreach (Exception e in CreateMethodList())
                Program.Logger.Write(LogType.Debug, "PacketHandler: {0}", e.Message);
        }

        /* Creates a method list. */
        private Exception[] CreateMethodList()
        {
            // Gathering the errors lets one bad handler be skipped while the others still
            // register.
            List<Exception> Exceptions = new List<Exception>();

            /* Grab all methods from Client class. */
            var ClientMethods = typeof(Client).GetMethods();

            foreach (MethodInfo Method in ClientMethods)
            {
                /* Only accepts public instance methods. */
                if (Method.IsStatic || !Method.IsPublic)
                    continue;

                /* Grab all attributes declared on the method itself. */
                var MethodAttributes = Method.GetCustomAttributes(false);

                foreach (Attribute Attribute in MethodAttributes)
                {
                    /* In case HandlesPacket hasn't been found, continue. */
                    if (!(Attribute is HandlesPacket))
                        continue;

                    // Exactly one parameter is accepted. A failure stops the scan of this method's
                    // attributes, so none of its codes register.
                    var Parameters = Method.GetParameters();
                    if (Parameters.Length < 1 || Parameters.Length > 1)
                    {
                        Exceptions.Add(new TargetParameterCountException(string.Format("Too many or no parameters for function \"{0}\", expecting 1.", Method.Name)));
                        break;
                    }

                    if (Parameters[0].ParameterType != typeof(DataPacket))
                    {
                        Exceptions.Add(new ParameterTypeException(string.Format("The parameter has to be a DataPacket in function \"{0}\".", Method.Name)));
                        break;
                    }

                    /* Only one parameter, which is the Packet itself, let's add it. */
                    uint Header = ((HandlesPacket)Attribute).Header;
                    // Example: IN_SPAWN_PLAYER, 0x0000FF00, has a high half of 0, so it fills slot
                    // 0xFF00 of OP0000. A code of 0x12340005 would go to slot 5 of OPDEFA.
                    switch (Header & 0xffff0000)
                    {
                        case (0x00000000):
                            {
                                // A taken slot keeps its first method. The duplicate is only
                                // reported, and continue moves on to the method's next attribute.
                                if (Operations["OP0000"][Header & 0xffff] != null)
                                {
                                    Exceptions.Add(new PacketRegisteredException("Packet handler has already been registered."));
                                    continue;
                                }

                                Operations["OP0000"][Header & 0xffff] = Method;
                                continue;
                            }
                        case (0x00ff0000):
                            {
                                if (Operations["OP00FF"][Header & 0xffff] != null)
                                {
                                    Exceptions.Add(new PacketRegisteredException("Packet handler has already been registered."));
                                    continue;
                                }

                                Operations["OP00FF"][Header & 0xffff] = Method;
                                continue;
                            }
                        case (0xf0000000):
                            {
                                if (Operations["OPF000"][Header & 0xffff] != null)
                                {
                                    Exceptions.Add(new PacketRegisteredException("Packet handler has already been registered."));
                                    continue;
                                }

                                Operations["OPF000"][Header & 0xffff] = Method;
                                continue;
                            }
                        case (0xffff0000):
                            {
                                if (Operations["OPFFFF"][Header & 0xffff] != null)
                                {
                                    Exceptions.Add(new PacketRegisteredException("Packet handler has already been registered."));
                                    continue;
                                }

                                Operations["OPFFFF"][Header & 0xffff] = Method;
                                continue;
                            }
                        default:
                            // Here 0x12340005 and 0x56780005 compete for slot 5, so the second one
                            // is reported as a duplicate even though the codes differ.
                            if (Operations["OPDEFA"][Header & 0xffff] != null)
                            {
                                Exceptions.Add(new PacketRegisteredException("Packet handler has already been registered."));
                                continue;
                            }

                            Operations["OPDEFA"][Header & 0xffff] = Method;
                            continue;
                    }
                }
            }

            /* Return exception array. */
            return Exceptions.ToArray();
        }

        /* Handles a packet to a predefined method. */
        public bool HandleDataPacket(Client DataClient, DataPacket Packet, uint Header)
        {
            // Returns false when the slot is empty, so Client can log the unknown code; true means
            // the method was invoked.
            switch (Header & 0xffff0000)
            {
                case (0x00000000):
                    {
                        if (Operations["OP0000"][Header & 0xffff] != null)
                        {
                            /* Only one parameter, which is the packet, let's fire it. */
                            Parameters[0] = Packet;
                            // The handler runs on DataClient. Any exception it throws comes back
                            // wrapped in TargetInvocationException and propagates to the caller.
                            Operations["OP0000"][Header & 0xffff].Invoke(DataClient, Parameters);
                        }
                        else
                            return false;
                        break;
                    }
                case (0x00ff0000):
                    {
                        if (Operations["OP00FF"][Header & 0xffff] != null)
                        {
                            /* Only one parameter, which is the packet, let's fire it. */
                            Parameters[0] = Packet;
                            Operations["OP00FF"][Header & 0xffff].Invoke(DataClient, Parameters);

                        }
                        else
                            return false;
                        break;
                    }
                case (0xf0000000):
                    {
                        if (Operations["OPF000"][Header & 0xffff] != null)
                        {
                            /* Only one parameter, which is the packet, let's fire it. */
                            Parameters[0] = Packet;
                            Operations["OPF000"][Header & 0xffff].Invoke(DataClient, Parameters);
                        }
                        else
                            return false;
                        break;
                    }
                case (0xffff0000):
                    {
                        if (Operations["OPFFFF"][Header & 0xffff] != null)
                        {
                            /* Only one parameter, which is the packet, let's fire it. */
                            Parameters[0] = Packet;
                            Operations["OPFFFF"][Header & 0xffff].Invoke(DataClient, Parameters);
                        }
                        else
                            return false;
                        break;
                    }
                // Example: code 0x56780005 finds a method registered for 0x12340005, fails the
                // full-header test and returns false.
                default:
                    {
                        // The default table holds several high halves, so the handler's own header
                        // must match in full.
                        if (Operations["OPDEFA"][Header & 0xffff] != null
                            && Operations["OPDEFA"][Header & 0xffff].GetCustomAttributes<HandlesPacket>(false).Any(Handles => Handles.Header == Header))
                        {
                            /* Only one parameter, which is the packet, let's fire it. */
                            Parameters[0] = Packet;
                            Operations["OPDEFA"][Header & 0xffff].Invoke(DataClient, Parameters);
                        }
                        else
                            return false;
                        break;
                    }
            }

            return true;
        }
    }
}
