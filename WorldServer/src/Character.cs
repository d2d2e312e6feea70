/*
 * Holds one character's identity, appearance, class, attributes, item list and position as plain
 * fields. As a struct it is copied on assignment, but a copy's CharacterItems still refers to the
 * same list.
 */
using System.Collections.Generic;

namespace WorldServer
{
    public struct Character
    {
        /* ID's */
        public int CharacterID;
        public string CharacterName;
        public int CharacterSlot;
        public int MapID;
        public int HairID;
        public int HairColor;
        public int FaceID;

        /* Characteristics */
        public int Gender;
        public int Class;

        /* Attributes */
        public int Level;
        public int Strength;
        public int Stamina;
        public int Dexterity;
        public int Intelligence;

        /* Items & Containers */
        public List<int> CharacterItems;

        /* Position */
        public Vector3 CharacterPosition;
    }
}
