/*
 * Parameterless handler for the COM component's disconnected event, bound to its type library by
 * TypeIdentifier.
 */
using System.Runtime.InteropServices;

namespace zkemkeeper
{
    [TypeIdentifier("fe9ded34-e159-408e-8490-b720a5e632c7", "zkemkeeper._IZKEMEvents_OnDisConnectedEventHandler")]
    public delegate void _IZKEMEvents_OnDisConnectedEventHandler();
}
