/*
 * Shares one Random behind a lazily created instance and serializes every draw on the same lock.
 */
using System;

namespace VelreLia.Shared.Core
{
    public sealed class RandomNumber
    {
        private static volatile RandomNumber instance = null;
        private static object syncRoot = new Object();
        static Random random = null;

        private RandomNumber()
        {
            random = new Random();
        }

        public static RandomNumber Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new RandomNumber();
                    }
                }

                return instance;
            }
        }

        public int GetRandom(int lower, int upper)
        {
            // Random isn't thread-safe, hence the lock; upper is exclusive, so GetRandom(1, 7)
            // yields 1 to 6, and a lower above upper throws.
            lock (syncRoot)
            {
                return random.Next(lower, upper);
            }
        }
    }
}
