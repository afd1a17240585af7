using System;

namespace Agilent.BasebandStudio.N5103.Hardware
{
    /// <summary>
    /// The values index the lookup tables.
    /// </summary>
    public enum TriggerSource
    {
        TimeMuxerInputCommand = 0,
        UplinkGatedIdle = 1
    }

    public enum PolarityType
    {
        NegativeVoltage,
        PositiveVoltage
    }

    /// <summary>
    /// Which trigger: the third index of the trigger delay table.
    /// </summary>
    public enum TriggerDelayPair
    {
        StartTrigger = 0,
        StopTrigger = 1
    }
}
