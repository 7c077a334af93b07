/*
 * Marker attribute with no members or data, allowed on types, constructors, methods, properties,
 * fields, events, interfaces and delegates.
 */
using System;
using JetBrains.Annotations;

namespace PtxUtils
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor |
        AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
        AttributeTargets.Interface | AttributeTargets.Delegate)]
    public sealed class StableAPI : Attribute
    {
        [UsedImplicitly]
        public StableAPI()
        {
        }
    }
}
