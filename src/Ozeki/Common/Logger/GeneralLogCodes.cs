/*
 * Integer codes for general log entries: debug, trace, version, and the scheduler's clear,
 * enqueue, execute and finish events.
 */
using System;

namespace Ozeki.Common.Logger
{
    public enum GeneralLogCodes : int
	{
		Debug = 0,
		Trace = 1,
		Version = 2,
		Scheduler_Clear = 3,
		Scheduler_Execute = 4,
		Scheduler_Finished = 5,
		Scheduler_FinishFailed = 6,
		Scheduler_Enqueue = 7,
	}
}
