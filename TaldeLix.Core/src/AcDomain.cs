using System;
using System.Threading;
using TaldeLix.Core.Extensions;

namespace TaldeLix.Core
{
    public sealed class AcDomain
    {
        private static readonly AcDomain Instance;
        
        private int _uniqueInt32 = 0;
        private long _uniqueInt64 = 0;
        private string _processName;

        public string ProcessName => Instance._processName;

        #region Production version
        public static bool IsDeveloperVersion
        {
            get
            {
                #if DEBUG
                            return true;
                #else
                return false;
                #endif
            }
        }

        public static bool IsProductVersion
        {
            get
            {
                #if RELEASE
                            return true;
                #else
                return false;
                #endif
            }
        }
        #endregion
        
        public static int ProcessorCount(double multiplier = 1)
        {
            var count = (int)(multiplier * Environment.ProcessorCount);
            return count <= 0 ? count + 1 : count;
        }

        private AcDomain() { }

        static AcDomain() => Instance = new();

        private readonly object _forLock = new();

        public static int NextUniqueInt32 => Interlocked.Increment(ref Instance._uniqueInt32);
        public static long NextUniqueInt64 => Interlocked.Increment(ref Instance._uniqueInt64);
    }
}
