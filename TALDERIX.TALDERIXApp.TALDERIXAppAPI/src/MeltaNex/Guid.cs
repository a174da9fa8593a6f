/*
 * Declares a 16-byte sequential value type whose CopyFrom passes both pointers unchanged to
 * Module1.GuidCopy.
 */
namespace MeltaNex {
    using System;
    using System.Runtime.InteropServices;
    
    
    [StructLayout(LayoutKind.Sequential, Size=16)]
    [System.Runtime.CompilerServices.UnsafeValueType()]
    [System.Runtime.CompilerServices.NativeCppClass()]
    internal struct Guid {
        
        [System.Runtime.CompilerServices.SpecialName()]
        public static unsafe void CopyFrom(Guid* A_0, Guid* A_1) {
            Module1.GuidCopy(A_0, A_1);
        }
    }
}
