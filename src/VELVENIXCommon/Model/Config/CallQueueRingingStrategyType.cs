/*
 * How a call queue rings its members: all at once, at random, or by prioritised hunt.
 */
using System;

namespace VELVENIXCommon.Model.Config
{
    public enum CallQueueRingingStrategyType
    {
        RingAll = 0,
        Random = 1,
        PrioritisedHunt = 2
    } 
}
