/*
 * Stores the timing-measurement settings and the last measured time for its controller. Each
 * settings setter stores its value unconditionally, sets IsDirty and raises ModelHasChanged with a
 * TMEventArgs naming that parameter; the controller does the equality checks and validation.
 * XmlElement attributes name the serialized elements, while MeasuredTime is excluded from XML and
 * never sets IsDirty. The defaults are: off, start on TimeMuxerInputCommand, stop on
 * UplinkGatedIdle, negative polarity on both triggers and zero delays.
 */
using System;
using Agilent.BasebandStudio.N5103.Hardware;
using System.Xml.Serialization;
using Agilent.BasebandStudio.N5103.CommonUtilities;

namespace Agilent.BasebandStudio.N5103.TimingMeasurement
{

	#region  TMModel
    public class TMModel : Model
    {
        private double          _measuredTime = 0.0;
        private bool            _operatingState = false;

        private TriggerSource   _startTriggerSource = TriggerSource.TimeMuxerInputCommand;
        private UInt32          _startTriggerDelay = 0;
        private PolarityType    _startTriggerPolarity = PolarityType.NegativeVoltage;

        private TriggerSource   _stopTriggerSource = TriggerSource.UplinkGatedIdle;
        private UInt32          _stopTriggerDelay = 0;
        private PolarityType    _stopTriggerPolarity = PolarityType.NegativeVoltage;

        public TMModel()
        {
        }

        /// <summary>
        /// Writes the fields directly, bypassing the setters, so no per-property events fire and
        /// IsDirty is not set; one Properties event follows instead. _measuredTime is not copied.
        /// If m is not a TMModel, tmpM is null and the first field read throws
        /// NullReferenceException.
        /// </summary>
        public override void Copy(Model m)
        {
            TMModel tmpM = m as TMModel;

            _operatingState = tmpM._operatingState;

            _startTriggerSource = tmpM._startTriggerSource;
            _startTriggerDelay = tmpM._startTriggerDelay;
            _startTriggerPolarity = tmpM._startTriggerPolarity;

            _stopTriggerSource = tmpM._stopTriggerSource;
            _stopTriggerDelay = tmpM._stopTriggerDelay;
            _stopTriggerPolarity = tmpM._stopTriggerPolarity;

            ModelHasChanged(this, new ModelEventArgs(EventType.Properties));
        }

        #region public member variables
        /// <summary>
        /// No equality check here: assigning the same value still marks the model dirty and raises
        /// the event.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("OperatingState")]
        public bool OperatingState
        {
            get { return _operatingState; }
            set 
            {
                _operatingState = value;
                IsDirty = true;
                ModelHasChanged(this, new TMEventArgs(TMParam.OperatingState));
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("StartTriggerSource")]
        public TriggerSource StartTriggerSource
        {
            get { return _startTriggerSource; }
            set 
            {
                _startTriggerSource = value;
                IsDirty = true;
                ModelHasChanged(this, new TMEventArgs(TMParam.StartTriggerSource));
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("StartTriggerDelay")]
        public UInt32 StartTriggerDelay
        {
            get { return _startTriggerDelay; }
            set 
            {
                _startTriggerDelay = value;
                IsDirty = true;
                ModelHasChanged(this, new TMEventArgs(TMParam.StartTriggerDelay));
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("StartTriggerPolarity")]
        public PolarityType StartTriggerPolarity
        {
            get { return _startTriggerPolarity; }
            set 
            {
                _startTriggerPolarity = value;
                IsDirty = true;
                ModelHasChanged(this, new TMEventArgs(TMParam.StartTriggerPolarity));
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("StopTriggerSource")]
        public TriggerSource StopTriggerSource
        {
            get { return _stopTriggerSource; }
            set 
            {
                _stopTriggerSource = value;
                IsDirty = true;
                ModelHasChanged(this, new TMEventArgs(TMParam.StopTriggerSource));
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("StopTriggerDelay")]
        public UInt32 StopTriggerDelay
        {
            get { return _stopTriggerDelay; }
            set 
            {
                _stopTriggerDelay = value;
                IsDirty = true;
                ModelHasChanged(this, new TMEventArgs(TMParam.StopTriggerDelay));
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("StopTriggerPolarity")]
        public PolarityType StopTriggerPolarity
        {
            get { return _stopTriggerPolarity; }
            set 
            {
                _stopTriggerPolarity = value;
                IsDirty = true;
                ModelHasChanged(this, new TMEventArgs(TMParam.StopTriggerPolarity));
            }
        }

        // Read-only status variables

        [System.Xml.Serialization.XmlIgnoreAttribute]
        public double MeasuredTime
        {
            get { return _measuredTime; }
            set 
            {
                _measuredTime = value;
                ModelHasChanged(this, new TMEventArgs(TMParam.MeasuredTime));
            }
        }

        #endregion  public member variables
    }
	#endregion  TMModel
}
