// Stand-in for the device: a simulated driver, used until SetHardwareSystem hands in the
// physical one.
using System;

namespace Agilent.BasebandStudio.N5103.Hardware
{
    #region  HgSimulated
    /// <summary>
    /// Keeps every value written to it. Arming a run takes both trigger events at once;
    /// each trigger fires its own delay (in nanoseconds) later, and the result is the interval
    /// between them.
    /// </summary>
    public class HgSimulated : HgController
    {
        private bool            _triggerMode = false;

        private TriggerSource   _startTriggerSource = TriggerSource.TimeMuxerInputCommand;
        private uint            _startTriggerDelay = 0;
        /// <summary>
        /// Source, delay and polarity start at the first member of each enum and at zero.
        /// </summary>
        private PolarityType    _startTriggerPolarity = PolarityType.NegativeVoltage;

        private TriggerSource   _stopTriggerSource = TriggerSource.TimeMuxerInputCommand;
        private uint            _stopTriggerDelay = 0;
        private PolarityType    _stopTriggerPolarity = PolarityType.NegativeVoltage;

        /// <summary>
        /// Only stored here and not used in the result below; the calibration lookups of this
        /// driver's user read them.
        /// </summary>
        private int             _linkSfp = 0;
        private int             _linkRate = 0;

        /// <summary>
        /// Set when a run is armed and cleared by StopTimingMeasurement. It also serves as the
        /// completion flag, so a run counts as completed as soon as it is armed.
        /// </summary>
        private bool            _isArmed = false;
        /// <summary>
        /// Computed when a run is armed and kept after it stops, so GetTimingMeasurementResult
        /// still returns the last interval.
        /// </summary>
        private double          _result = 0.0;

        public override bool TriggerMode
        {
            get { return _triggerMode; }
            set { _triggerMode = value; }
        }

        public override TriggerSource StartTriggerSource
        {
            get { return _startTriggerSource; }
            set { _startTriggerSource = value; }
        }

        public override uint StartTriggerDelay
        {
            get { return _startTriggerDelay; }
            set { _startTriggerDelay = value; }
        }

        public override PolarityType StartTriggerPolarity
        {
            get { return _startTriggerPolarity; }
            set { _startTriggerPolarity = value; }
        }

        public override TriggerSource StopTriggerSource
        {
            get { return _stopTriggerSource; }
            set { _stopTriggerSource = value; }
        }

        public override uint StopTriggerDelay
        {
            get { return _stopTriggerDelay; }
            set { _stopTriggerDelay = value; }
        }

        public override PolarityType StopTriggerPolarity
        {
            get { return _stopTriggerPolarity; }
            set { _stopTriggerPolarity = value; }
        }

        public override int LinkSfp
        {
            get { return _linkSfp; }
            set { _linkSfp = value; }
        }

        public override int LinkRate
        {
            get { return _linkRate; }
            set { _linkRate = value; }
        }

        public override void StartTimingMeasurement()
        {
            // Delays are whole nanoseconds. Casting to double before subtracting stops a stop
            // delay smaller than the start delay from wrapping around as unsigned, and gives a
            // negative time instead. Example: start 1000 and stop 2500 give 1500 ns, which is
            // 1.5e-6 s.
            _result = ((double)_stopTriggerDelay - _startTriggerDelay) * 1e-9;
            _isArmed = true;
        }

        public override void StopTimingMeasurement()
        {
            _isArmed = false;
        }

        /// <summary>
        /// True from arming until StopTimingMeasurement, with no wait for the trigger delays to
        /// elapse.
        /// </summary>
        public override bool IsTimingMeasurementCompleted()
        {
            return _isArmed;
        }

        public override double GetTimingMeasurementResult()
        {
            return _result;
        }
    }
    #endregion  HgSimulated
}
