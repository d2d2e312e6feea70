/*
 * Plain value types that carry a world's database row and a character's appearance, stats, items
 * and position.
 */
using System.Collections.Generic;

namespace ClusterServer
{
    public struct World
    {
        public int ParentID;
        public int WorldID;
        public string WorldName;
        public string WorldIP;
        public int Enabled;
        public int OnlineLimit;
    }
    public struct Character
    {
        public int CharacterID;
        public string CharacterName;
        public int CharacterSlot;
        public int MapID;
        public int HairID;
        public int HairColor;
        public int FaceID;
        public int Gender;
        public int Class;
        public int Level;
        public int Strength;
        public int Stamina;
        public int Dexterity;
        public int Intelligence;

        /// <summary>
        /// Copying a Character copies only this list reference, so the copies share one list, and
        /// it stays null until it is assigned.
        /// </summary>
        public List<int> CharacterItems;

        public Vector3 CharacterPosition;
    }
    public struct Vector3
    {
        public float PosX;
        public float PosY;
        public float PosZ;
    }
}
