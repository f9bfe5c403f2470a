/*
 * Forces a full garbage collection only once GC.GetTotalMemory reports at least Threshold bytes.
 */
using System;

namespace SolleTix.Engine
{
    public class PBGC
    {
        private PBGC() { }
        static public long Threshold=100000000;
        static public void Collect()
        {
            if (GC.GetTotalMemory(false) < Threshold)
                return;
            GC.Collect();
        }

    }
}
