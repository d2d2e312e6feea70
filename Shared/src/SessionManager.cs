/*
 * Hands out random session keys held in a set, so no two live clients share a key until Destroy
 * frees it.
 */
using System;
using System.Collections.Generic;

namespace Shared
{
    public class SessionManager
    {
        private HashSet<int> Sessions = new HashSet<int>();

        /// <summary>
        /// Returns a random session key that no live client holds.
        /// </summary>
        public int Generate()
        {
            // The lock serialises Generate and Destroy, because HashSet does not support
            // concurrent writers.
            lock (this.Sessions)
            {
                int Key;
                do
                {
                    // Next() yields 0 to int.MaxValue - 1, so keys are never negative; Add returns
                    // false on a taken key and the loop draws again.
                    Key = Random.Shared.Next();
                }
                while (!this.Sessions.Add(Key));

                return Key;
            }
        }
        public void Destroy(int Key)
        {
            lock (this.Sessions)
            {
                this.Sessions.Remove(Key);
            }
        }
    }
}
