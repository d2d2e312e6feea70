/*
 * Holds a position as three single-precision coordinates, copied by value.
 */
namespace WorldServer
{
    public struct Vector3
    {
        public float PosX;
        public float PosY;
        public float PosZ;
    }
}
