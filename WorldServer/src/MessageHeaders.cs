/*
 * Inbound message codes; 0xff00 is dispatched to HandlePlayerSpawn.
 */
using Shared;

namespace WorldServer
{
    public class MessageHeaders
    {
        /* Inbound Message Headers */
        public const int IN_SPAWN_PLAYER = 0xff00;
    }
}
