using System;
using Quartz;

namespace Quartz.Impl.Triggers
{

    /// <summary>
    /// Transforms a fire time computed for a calendar interval trigger.
    /// </summary>
    /// <param name="trigger">The trigger the fire time belongs to.</param>
    /// <param name="value">The computed fire time.</param>
    /// <returns>The transformed fire time.</returns>
    public delegate DateTimeOffset? TransformFireTimeDelegate(ICalendarIntervalTrigger trigger, DateTimeOffset? value);
}
