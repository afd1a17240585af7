using System;

namespace Agilent.BasebandStudio.N5103.Hardware
{
    #region  HgController
    /// <summary>
    /// The hardware driver of the time measurement. LinkSfp and LinkRate are set by the link
    /// module and index the calibration tables.
    /// </summary>
    public abstract class HgController
    {
        public abstract bool TriggerMode { get; set; }

        public abstract TriggerSource StartTriggerSource { get; set; }
        public abstract uint StartTriggerDelay { get; set; }
        public abstract PolarityType StartTriggerPolarity { get; set; }

        public abstract TriggerSource StopTriggerSource { get; set; }
        public abstract uint StopTriggerDelay { get; set; }
        public abstract PolarityType StopTriggerPolarity { get; set; }

        public abstract int LinkSfp { get; set; }
        public abstract int LinkRate { get; set; }

        public abstract void StartTimingMeasurement();
        public abstract void StopTimingMeasurement();
        public abstract bool IsTimingMeasurementCompleted();

        /// <summary>
        /// The measured time in seconds.
        /// </summary>
        public abstract double GetTimingMeasurementResult();
    }
    #endregion  HgController
}
