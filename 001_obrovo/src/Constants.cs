/*
 * Holds two mutable static integers that any code can read or reassign.
 */
using System;

namespace obrovo
{
    class Constants
    {
        public Constants()
        {}

        public static Int32 WaitTimeMs = 35000;
        public static Int32 WaitTimeConnectMs = 115000;
        
    }
}
