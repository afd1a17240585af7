/*
 * Runs a timing measurement on the hardware between a start trigger and a stop trigger. Settings
 * live in a TMModel, and each change reaches the HgController through a matching private HW*
 * helper. Public setters first check the change against uplink capture and C&M receive, then store
 * it in the model and write it to the hardware; PostLoad pushes the whole model at once. Start is
 * called once per cycle: the first call resets and arms, and later calls react to OperatingState
 * changes or poll for completion. A finished result goes to the model, the status pane and,
 * asynchronously, to every OnTMCompleted subscriber.
 */
using System;
using System.Runtime.CompilerServices;
using Agilent.BasebandStudio.N5103.CommonUtilities;
using Agilent.BasebandStudio.N5103.Hardware;
using Agilent.BasebandStudio.N5103.Link;
using Agilent.BasebandStudio.N5103.Uplink;
using Agilent.BasebandStudio.PropertyGridLibrary;
using System.Windows.Forms;

namespace Agilent.BasebandStudio.N5103.TimingMeasurement
{
    /// <summary>
    /// Signature for OnTMCompleted subscribers; Start runs each one through BeginInvoke, so
    /// handlers do not run on the thread that called Start.
    /// </summary>
    public delegate void       TMCompletedHandler(object sender,TMCompletedEventArgs e);

    public class TMController : Controller
    {
        #region Constants
        /// <summary>
        /// Inclusive lower bound that both delay setters check before a value reaches the model or
        /// the hardware.
        /// </summary>
        public const uint      MIN_DELAY = 0;
        /// <summary>
        /// Inclusive upper bound that both delay setters check.
        /// </summary>
        public const uint      MAX_DELAY = 16000000;
        #endregion Constants

        #region Attributes
        /// <summary>
        /// Holds every setting and the last result, and is also assigned to ControllerModel so the
        /// base class works on the same instance.
        /// </summary>
        private TMModel        _m = null;

        // NOTE: HgController is set to the physical HW through SetHardwareSystem. A simulated
        // driver will be used until then.
        private HgController   _hgController = new HgSimulated();

        /// <summary>
        /// Filled only by the StatusMonitorModel setter, so that setter must run before PostLoad or
        /// any trigger-source setter updates the status rows.
        /// </summary>
        private string         _measuredTimeStatusID;
        private string         _measurementUncertaintyStatusID;

        /// <summary>
        /// Seconds-to-nanoseconds factor of 1e9, applied to the hardware result in Start.
        /// </summary>
        private double         _nsecUnitMultiplier = Math.Pow(10, 9);

        private LinkController _linkController;

        // Reference to keep track of tc&m receiver
        private bool           _isCMCapturing = false;

        /// <summary>
        /// Backing delegate for OnTMCompleted; Start walks its invocation list so each subscriber
        /// gets its own asynchronous call.
        /// </summary>
        private TMCompletedHandler   _tmCompleteDelegates;
        #endregion Attributes

        #region Events
        /// <summary>
        /// Both accessors are synchronized on the instance, so concurrent subscribe and unsubscribe
        /// calls cannot lose a handler.
        /// </summary>
        public event TMCompletedHandler OnTMCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add    { _tmCompleteDelegates += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _tmCompleteDelegates -= value; }
        }
        #endregion Events

        /// <summary>
        /// Turns the uncertainty into status text at the Precision set in the constructor; only its
        /// Text is shown.
        /// </summary>
        private ShortTimeNumericControl _numericControl;

        // First dimension is for link
        // Second dimension is for rate
        // Third dimension is for start trigger source
        // Fourth dimension is for stop trigger source
        // Fifth dimension stores the uncertainties; index 1 is the measurement uncertainty
        private double[][][][][] _triggerCorrectionLookup;

        // First dimension is for link
        // Second dimension is for rate
        // Third dimension is for which trigger (start or stop)
        // Fourth dimension, 2, stores (in order) the trigger delay and the trigger uncertainty
        private double[][][][]       _triggerDelayTable = null;

        // needed to check whether an uplink capture is in progress
        private UplinkController      _uplinkController = null;

        /// <summary>
        /// Set from the moment the hardware is told to start until a result is read or the hardware
        /// is stopped; Stop only sends StopTimingMeasurement while it is set.
        /// </summary>
        bool _isMeasuring = false;
        /// <summary>
        /// Set by the first Start call and cleared by Stop; it selects Start's setup branch or its
        /// polling branch and takes part in the setters' uplink-capture guard.
        /// </summary>
        bool _isPlaying = false;
        /// <summary>
        /// OperatingState as last handled by Start; a difference from the current value means the
        /// hardware must be started or stopped.
        /// </summary>
        bool _prevOpState = false;
        
        #region Constructors
        /// <summary>
        /// Keeps references to the two lookup tables rather than copies. The getters index those
        /// tables directly, so they must cover every link, rate and trigger source the hardware can
        /// report. uc must not be null, because every trigger setter reads its OperatingState.
        /// </summary>
        public TMController(LinkController l, UplinkController uc, 
                            double[][][][][] triggerCorrectionLookup, 
                            double[][][][]       triggerDelayTable)
        {
            _m = new TMModel();

            ControllerModel = _m;

            _linkController = l;
            _numericControl = new ShortTimeNumericControl();
            _numericControl.Precision = 2;
            _triggerDelayTable = triggerDelayTable;
            _triggerCorrectionLookup = triggerCorrectionLookup;
            _uplinkController = uc;
        }
        #endregion Constructors

        /// <summary>
        /// Only records the flag, so a measurement that is already running is not stopped by this
        /// handler.
        /// </summary>
        public void OnCAndMReceiveActiveChanged(object sender,
                                                CAndMReceiveActiveChangedEventArgs ea)
        {
             // Setting changes and turning the measurement on are blocked while this flag is set.
             _isCMCapturing = ea.IsActive();
        }

        // For convenience in setting up the Status page, let's handle all the status-related
        // updates in here.
        public override StatusMonitorModel StatusMonitorModel
        {
            get { return base.StatusMonitorModel; }
            // Creates the measured-time and uncertainty status rows and keeps their IDs; the
            // uncertainty row starts from the hardware's current link and rate.
            set 
            {
                base.StatusMonitorModel = value;

                string category = "5. Timing Measurement";

                Status measuredTimeStatus = new Status(category, "Measured Time", 
                                         "The time measured from start trigger to stop trigger.",
                                         "0 ns");
                _measuredTimeStatusID = measuredTimeStatus.getID();

                // Computed before the Status is built, because the row takes _numericControl.Text
                // as its initial text.
                _numericControl.Value = (decimal)GetMeasurementUncertainty();

                Status uncertaintyStatus = new Status(category, "Time Measurement Uncertainty", 
                                  "The uncertainty on the measurement is based on clock resolution and selected trigger uncertainty.",
                                  _numericControl.Text);
                _measurementUncertaintyStatusID = uncertaintyStatus.getID();

                StatusMonitorModel.AddStatus(measuredTimeStatus);
                StatusMonitorModel.AddStatus(uncertaintyStatus);
            }
        }

        /// <summary>
        /// Replaces the simulated driver; settings already in the model are not written to the new
        /// hardware until PostLoad or a setter runs.
        /// </summary>
        public void SetHardwareSystem(HgController c)
        {
            _hgController = c;
        }

        /// <summary>
        /// Writes the trigger mode and then every start and stop setting to the current
        /// HgController, then refreshes the uncertainty row from the hardware's link and rate.
        /// </summary>
        public override void PostLoad()
        {
            // Download all parameters to HW. Exceptions are not caught since
            // C&M receive and Link sfp/rate are initialized before TM.
            HWTriggerMode();
            HWStartTriggerSource();
            HWStartTriggerDelay();
            HWStartTriggerPolarity();

            HWStopTriggerSource();
            HWStopTriggerDelay();
            HWStopTriggerPolarity();
            
            // update status pane
            _numericControl.Value = (decimal)GetMeasurementUncertainty();
            StatusMonitorModel.UpdateStatus(_measurementUncertaintyStatusID, _numericControl.Text);
        }

        /// <summary>
        /// The first call shows "0 ns", marks playing and snapshots OperatingState, starting the
        /// hardware only if it is on. Later calls start or stop the hardware when OperatingState
        /// differs from the snapshot, or else poll while measuring. Trace: Start runs with the
        /// state off, giving snapshot false; the user then switches it on; the next call sees true
        /// versus false and starts the hardware.
        /// </summary>
        public void Start()
        {
            if (!_isPlaying)
            {
                // reset measurement
                StatusMonitorModel.UpdateStatus(_measuredTimeStatusID, "0 ns");

                _isPlaying = true;

                // Snapshot so later calls react only to a change made after this point.
                _prevOpState = OperatingState;

                if(OperatingState)
                {
                    _isMeasuring = true;
                    _hgController.StartTimingMeasurement();
                    MessageMonitorModel.PostMessage(new Message(this,"Timing measurement started",DateTime.Now,MessageType.Info));
                }
            }
            else
            {
                // if state has changed, enable measurement
                // Using the operatingState to check if we should
                // start timing measurement
                if(OperatingState != _prevOpState)
                {
                    if (OperatingState)
                    {
                        _isMeasuring = true;
                        _hgController.StartTimingMeasurement();
                        MessageMonitorModel.PostMessage(new Message(this,"Timing measurement started",DateTime.Now,MessageType.Info));
                    }
                    else
                    {
                        _hgController.StopTimingMeasurement();
                        _isMeasuring = false;
                    }

                    // Records the handled state so each change starts or stops the hardware once.
                    _prevOpState = OperatingState;
                }
                else if (_isMeasuring)
                {
                    // if measuring, check to see if it's complete
                    if (_hgController.IsTimingMeasurementCompleted())
                    {
                        // The result is in seconds, as the 1e9 factor applied below shows.
                        double tR = _hgController.GetTimingMeasurementResult();
                        // Goes through the property, which writes the model, and raises its change
                        // event, only for a new value.
                        MeasuredTime = tR;

                        // disable the measurement
                        OperatingState = false;

                        // send event to fire a task to complete TM command 
                        TMCompletedEventArgs eA = new TMCompletedEventArgs(tR);
                        // Each handler is passed as its own async state, so TMResultsReturned can
                        // call EndInvoke on the matching delegate; a slow handler does not delay
                        // the next poll. All handlers share the one event-args instance.
                        if (_tmCompleteDelegates != null)
                        {
                            foreach(TMCompletedHandler del in _tmCompleteDelegates.GetInvocationList())
                            {
                                del.BeginInvoke(this, eA, new AsyncCallback(TMResultsReturned), del);
                            }
                        }
            
                        MessageMonitorModel.PostMessage(new Message(this,"Timing measurement completed",DateTime.Now,MessageType.Info));

                        // update measurement
                        double nanoseconds = tR * _nsecUnitMultiplier;
                        // The value is in nanoseconds: a result of
                        // 1.5e-6 s times 1e9 gives 1500, shown as "1500 ns". The cast to UInt32
                        // assumes a non-negative result below about 4.29 s; outside that range the
                        // conversion does not give a meaningful count.
                        double roundedValue = Math.Round(nanoseconds);
                        String str = Convert.ToString((UInt32)roundedValue) + " ns";
                        StatusMonitorModel.UpdateStatus(_measuredTimeStatusID, str);

                        // Setting OperatingState to false above left _prevOpState true, so the
                        // next Start call sees a change and sends StopTimingMeasurement before
                        // going idle.
                        _isMeasuring = false;
                    }
                    else
                    {
                        // Posted on every poll that finds the hardware still busy, giving one log
                        // entry per cycle until completion.
                        MessageMonitorModel.PostMessage(new Message(this,"Timing measurement not complete",DateTime.Now,MessageType.Info));
                    }
                }
                // else wait for next cycle
            }
        }

        private void TMResultsReturned(IAsyncResult iar)
        {
            // EndInvoke is required to finish each BeginInvoke call. It rethrows any exception
            // raised by the handler, which is dropped here so that it cannot end the process.
            TMCompletedHandler d = (TMCompletedHandler)iar.AsyncState;
            try
            {
                d.EndInvoke(iar);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The model's OperatingState is left as it is, so a later first Start call arms the
        /// hardware again if it is still on.
        /// </summary>
        public void Stop()
        {
            if(_isMeasuring)
            {
                _hgController.StopTimingMeasurement();
                _isMeasuring = false;
            }

            // Clearing this flag sends the next Start call through setup again and lifts the
            // uplink-capture part of the setters' guard.
            _isPlaying = false;
        }

        /// <summary>
        /// Unlike the settings, this has no guard and no hardware write; it only stores a new value
        /// in the model.
        /// </summary>
        public double MeasuredTime
        {
            get { return _m.MeasuredTime; }
            set 
            {
                if(_m.MeasuredTime != value)
                {
                    _m.MeasuredTime = value;
                }
            }
        }

        #region Model public operations
        /// <summary>
        /// The setter stores the previous value in _prevOpState, so the next Start call sees a
        /// difference and starts or stops the hardware. It then passes the new boolean straight to
        /// the hardware trigger mode.
        /// </summary>
        public bool OperatingState
        {
            get { return _m.OperatingState; }
            set
            {
                if (_m.OperatingState != value)
                {
                    // Only turning the measurement on is refused, playing or idle, so that Start
                    // cannot arm it during C&M receive; turning it off is always allowed.
                    if (_isCMCapturing && value)
                    {
                        throw new ApplicationException("Cannot start timing measurement while C&M receive is in progress");
                    }

                    _prevOpState = _m.OperatingState;
                    _m.OperatingState = value;
                    HWTriggerMode();
                }
            }
        }
        private void HWTriggerMode()
        {
            _hgController.TriggerMode = _m.OperatingState;
        }


        /// <summary>
        /// A change is refused while an uplink capture runs during play or while C&amp;M receive is
        /// active. Otherwise the change goes to the model and the hardware, then the uncertainty is
        /// recomputed, because the start source is the third index of the correction lookup.
        /// </summary>
        public TriggerSource StartTriggerSource
        {
            get { return _m.StartTriggerSource; }
            set 
            {
                if (_m.StartTriggerSource != value)
                {
                    if ((_uplinkController.OperatingState && _isPlaying) || _isCMCapturing)
                    {
                        throw new ApplicationException("Cannot change start trigger source during uplink capture or C&M receive.");
                    }

                    _m.StartTriggerSource = value;
                    HWStartTriggerSource();

                    // re-compute uncertainity
                    _numericControl.Value = (decimal)GetMeasurementUncertainty();
                    StatusMonitorModel.UpdateStatus(_measurementUncertaintyStatusID, _numericControl.Text);
                }
            }
        }
        private void HWStartTriggerSource()
        {
            _hgController.StartTriggerSource = _m.StartTriggerSource;
        }

        /// <summary>
        /// The equality check comes first, so writing the current value never throws even during a
        /// capture; the guard comes next and then the range check.
        /// </summary>
        public uint StartTriggerDelay
        {
            get { return _m.StartTriggerDelay; }
            set 
            {
                if (_m.StartTriggerDelay != value)
                {
                    if ((_uplinkController.OperatingState && _isPlaying) || _isCMCapturing)
                    {
                        throw new ApplicationException("Cannot change start trigger delay value during uplink capture or C&M receive.");
                    }

                    // For example, 16000000 is accepted, while 16000001 throws and leaves both the
                    // model and the hardware unchanged.
                    if (value < MIN_DELAY || value > MAX_DELAY)
                    {
                        throw new ArgumentOutOfRangeException("Trigger delay must be in the range of [" + 
                                                              MIN_DELAY + "," + 
                                                              MAX_DELAY + "]");
                    }
                    _m.StartTriggerDelay = value;
                    HWStartTriggerDelay();
                }
            }
        }
        private void HWStartTriggerDelay()
        {
            _hgController.StartTriggerDelay = _m.StartTriggerDelay;
        }

        /// <summary>
        /// Polarity is not an index of the correction lookup, so unlike the source setters this one
        /// does not refresh the uncertainty row.
        /// </summary>
        public PolarityType StartTriggerPolarity
        {
            get { return _m.StartTriggerPolarity; }
            set 
            {
                if (_m.StartTriggerPolarity != value)
                {
                    if ((_uplinkController.OperatingState && _isPlaying) || _isCMCapturing)
                    {
                        throw new ApplicationException("Cannot change start trigger polarity during uplink capture or C&M receive.");
                    }

                    _m.StartTriggerPolarity = value;
                    HWStartTriggerPolarity();
                }
            }
        }
        private void HWStartTriggerPolarity()
        {
            _hgController.StartTriggerPolarity = _m.StartTriggerPolarity;
        }

        /// <summary>
        /// Same guard and order as StartTriggerSource; the stop source is the fourth index of the
        /// correction lookup, hence the status refresh.
        /// </summary>
        public TriggerSource StopTriggerSource
        {
            get { return _m.StopTriggerSource; }
            set 
            {
                if (_m.StopTriggerSource != value)
                {
                    if ((_uplinkController.OperatingState && _isPlaying) || _isCMCapturing)
                    {
                        throw new ApplicationException("Cannot change stop trigger source during uplink capture or C&M receive.");
                    }

                    _m.StopTriggerSource = value;
                    HWStopTriggerSource();

                    // re-compute uncertainity
                    _numericControl.Value = (decimal)GetMeasurementUncertainty();
                    StatusMonitorModel.UpdateStatus(_measurementUncertaintyStatusID, _numericControl.Text);
                }
            }
        }
        private void HWStopTriggerSource()
        {
            _hgController.StopTriggerSource = _m.StopTriggerSource;
        }

        /// <summary>
        /// Same rules as StartTriggerDelay: no-op for an equal value, then the capture guard, then
        /// the inclusive range check, then the model and the hardware.
        /// </summary>
        public uint StopTriggerDelay
        {
            get { return _m.StopTriggerDelay; }
            set 
            {
                if (_m.StopTriggerDelay != value)
                {
                    if ((_uplinkController.OperatingState && _isPlaying) || _isCMCapturing)
                    {
                        throw new ApplicationException("Cannot change stop trigger delay value during uplink capture or C&M receive.");
                    }

                    if (value < MIN_DELAY || value > MAX_DELAY)
                    {
                        throw new ArgumentOutOfRangeException("Trigger delay must be in the range of [" + 
                                                              MIN_DELAY + "," + 
                                                              MAX_DELAY + "]");
                    }
                    _m.StopTriggerDelay = value;
                    HWStopTriggerDelay();
                }
            }
        }
        private void HWStopTriggerDelay()
        {
            _hgController.StopTriggerDelay = _m.StopTriggerDelay;
        }

        /// <summary>
        /// Same guard as the other setters, with no uncertainty refresh.
        /// </summary>
        public PolarityType StopTriggerPolarity
        {
            get { return _m.StopTriggerPolarity; }
            set 
            {
                if (_m.StopTriggerPolarity != value)
                {
                    if ((_uplinkController.OperatingState && _isPlaying) || _isCMCapturing)
                    {
                        throw new ApplicationException("Cannot change stop trigger polarity during uplink capture or C&M receive.");
                    }

                    _m.StopTriggerPolarity = value;
                    HWStopTriggerPolarity();
                }
            }
        }
        private void HWStopTriggerPolarity()
        {
            _hgController.StopTriggerPolarity = _m.StopTriggerPolarity;
        }
        #endregion Model public operations


        #region utility operations 
        /// <summary>
        /// Link and rate come from the current driver, which is the simulated one until
        /// SetHardwareSystem, and are cast to uint to index the table. The last index 1 selects the
        /// uncertainty of the chosen trigger; an unsupported combination throws
        /// IndexOutOfRangeException.
        /// </summary>
        public double GetTriggerUncertainty(TriggerDelayPair which)
        {
            uint actualLink = (uint)_hgController.LinkSfp;
            uint actualRate = (uint)_hgController.LinkRate;

            return _triggerDelayTable[actualLink][actualRate][(int)which][1];
        }

        /// <summary>
        /// Same lookup path as GetTriggerUncertainty, but the last index 0 selects the delay.
        /// </summary>
        public double GetTriggerDelay(TriggerDelayPair which)
        {
            uint actualLink = (uint)_hgController.LinkSfp;
            uint actualRate = (uint)_hgController.LinkRate;
            return _triggerDelayTable[actualLink][actualRate][(int)which][0];
        }

        /// <summary>
        /// Indexes the correction table by hardware link, hardware rate, start source and stop
        /// source, each enum cast to uint, then takes index 1. For example, link 0, rate 1, start
        /// source 2 and stop source 3 read entry [0][1][2][3][1]. The enum order must match the
        /// table layout.
        /// </summary>
        public double GetMeasurementUncertainty()
        {
            uint actualLink = (uint)_hgController.LinkSfp;
            uint actualRate = (uint)_hgController.LinkRate;

            uint actualStartSource = (uint)StartTriggerSource;
            uint actualStopSource = (uint)StopTriggerSource;

            return _triggerCorrectionLookup[actualLink][actualRate][actualStartSource][actualStopSource][1];
        }
        #endregion utility operations 
    }

    /// <summary>
    /// Carries the raw hardware result, in seconds, to OnTMCompleted handlers through GetResult.
    /// </summary>
    public class TMCompletedEventArgs : System.EventArgs
    {
        private double _timeResult;

        public TMCompletedEventArgs(double timeResult)
        {
            _timeResult = timeResult; 
        }

        public double GetResult()
        {
            return _timeResult;
        }
    }     
}
