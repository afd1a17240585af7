/*
 * Lists the TMModel parameters that can change one at a time. The event args carry the changed
 * parameter and mark the event as a single-parameter change, so a subscriber can tell it apart
 * from a whole-model Properties change.
 */
using System;
using Agilent.BasebandStudio.N5103.CommonUtilities;

namespace Agilent.BasebandStudio.N5103.TimingMeasurement
{
    public enum TMParam
    {
        OperatingState,
        StartTriggerSource,
        StartTriggerDelay,
        StartTriggerPolarity,
        StopTriggerSource,
        StopTriggerDelay,
        StopTriggerPolarity,
        MeasuredTime
    }

    /// <summary>
    /// Names the single TMModel parameter that changed.
    /// </summary>
    public class TMEventArgs : ModelEventArgs
    {
        private TMParam _param;

        public TMEventArgs(TMParam param) : base(EventType.Parameter)
        {
            _param = param;
        }

        public TMParam Param
        {
            get { return _param; }
        }
    }
}
