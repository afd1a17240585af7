/*
 * Checks the timing measurement controller against the simulated driver it starts with, which the
 * tests reach by reflection to see what each setter and run wrote to the hardware. The calibration
 * tables hold distinct values built from a formula, so each expected number can be traced back to
 * the link, rate and trigger indices that were read. The tests cover trigger settings reaching the
 * model and driver, the status and message panes, the two-call Start cycle that arms and then
 * completes a run, asynchronous completion events, XML save and open, and the interlocks with
 * play, uplink capture and C&M receive.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using Agilent.BasebandStudio.N5103.CommonUtilities;
using Agilent.BasebandStudio.N5103.Hardware;
using Agilent.BasebandStudio.N5103.Link;
using Agilent.BasebandStudio.N5103.Uplink;
using Xunit;

namespace Agilent.BasebandStudio.N5103.TimingMeasurement.Tests
{
    /// <summary>
    /// Each test gets a TMController joined as the program joins it: calibration tables, the
    /// uplink controller, and the status and message panes attached.
    /// </summary>
    public class TMControllerTests
    {
        /// <summary>
        /// Shared with the controller, so a test sets the uplink capture state directly rather than
        /// through the controller.
        /// </summary>
        private UplinkController    _uplink = new UplinkController();
        /// <summary>
        /// Both panes are shared by every controller that NewController makes within a test, so a
        /// second controller adds its statuses to the same list.
        /// </summary>
        private StatusMonitorModel  _statuses = new StatusMonitorModel();
        private MessageMonitorModel _messages = new MessageMonitorModel();
        private TMController        _tm;
        private HgSimulated         _hg;

        /// <summary>
        /// xUnit creates a new instance for each test, so each test starts with fresh panes, a
        /// fresh controller and a default driver at link 0 and rate 0.
        /// </summary>
        public TMControllerTests()
        {
            _tm = NewController();
            _hg = DriverOf(_tm);
        }

        /// <summary>
        /// Two links and two rates; every entry differs, so reading a wrong index shows. The
        /// measurement uncertainty in ns is link*8 + rate*4 + start*2 + stop + 1, the trigger
        /// delay in us and its uncertainty in ns are link*4 + rate*2 + trigger + 1.
        /// </summary>
        private TMController NewController()
        {
            double[][][][][] lookup = new double[2][][][][];
            double[][][][] delays = new double[2][][][];
            for (int l = 0; l < 2; l++)
            {
                lookup[l] = new double[2][][][];
                delays[l] = new double[2][][];
                for (int r = 0; r < 2; r++)
                {
                    lookup[l][r] = new double[2][][];
                    delays[l][r] = new double[2][];
                    for (int a = 0; a < 2; a++)
                    {
                        // Example: link 1, rate 0 and the stop trigger give d = 4 + 0 + 1 + 1 = 6,
                        // which is a 6 us delay with a 6 ns uncertainty, as
                        // LookupsFollowDriverHandedIn expects.
                        int d = l * 4 + r * 2 + a + 1;
                        delays[l][r][a] = new double[] { d * 1e-6, d * 1e-9 };
                        lookup[l][r][a] = new double[2][];
                        for (int b = 0; b < 2; b++)
                        {
                            // Index 0 holds 99 ns, which no assertion expects, so reading index 0
                            // instead of index 1 makes the uncertainty checks fail.
                            lookup[l][r][a][b] = new double[] { 99e-9, (l * 8 + r * 4 + a * 2 + b + 1) * 1e-9 };
                        }
                    }
                }
            }
            TMController tm = new TMController(new LinkController(), _uplink, lookup, delays);
            tm.MessageMonitorModel = _messages;
            tm.StatusMonitorModel = _statuses;
            return tm;
        }

        /// <summary>
        /// The simulated driver the controller starts with, to see what reached it.
        /// </summary>
        private static HgSimulated DriverOf(TMController tm)
        {
            // Reads the private field by its name, so renaming that field breaks these tests, and
            // the cast throws if the controller holds a driver of another type.
            return (HgSimulated)typeof(TMController)
                .GetField("_hgController", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tm);
        }

        private string StatusValue(string name)
        {
            // Returns the first status with that name, or null when none has it, so a missing row
            // fails the string comparison.
            foreach (Status s in _statuses.Statuses)
            {
                if (s.Name == name)
                {
                    return s.Value;
                }
            }
            return null;
        }

        #region operations
        [Fact]
        public void TriggerSettingsReachModelAndDriver()
        {
            TMModel model = (TMModel)_tm.ControllerModel;
            ArrayList changed = new ArrayList();
            // Casting to TMEventArgs assumes that every change made through a setter is raised as
            // a single-parameter event.
            model.OnModelChanged += delegate(object sender, ModelEventArgs e) { changed.Add(((TMEventArgs)e).Param); };

            _tm.StartTriggerSource = TriggerSource.UplinkGatedIdle;
            _tm.StartTriggerDelay = 1000;
            _tm.StartTriggerPolarity = PolarityType.PositiveVoltage;
            _tm.StopTriggerSource = TriggerSource.TimeMuxerInputCommand;
            _tm.StopTriggerDelay = 2500;
            _tm.StopTriggerPolarity = PolarityType.PositiveVoltage;

            // Each of the six setters must raise exactly one event naming its parameter, in the
            // order they were set, mark the model dirty and pass the value on to the driver.
            Assert.True(model.IsDirty);
            Assert.Equal(new object[] { TMParam.StartTriggerSource, TMParam.StartTriggerDelay, TMParam.StartTriggerPolarity,
                                        TMParam.StopTriggerSource, TMParam.StopTriggerDelay, TMParam.StopTriggerPolarity },
                         changed.ToArray());
            Assert.Equal(1000u, model.StartTriggerDelay);
            Assert.Equal(TriggerSource.UplinkGatedIdle, _hg.StartTriggerSource);
            Assert.Equal(1000u, _hg.StartTriggerDelay);
            Assert.Equal(PolarityType.PositiveVoltage, _hg.StartTriggerPolarity);
            Assert.Equal(TriggerSource.TimeMuxerInputCommand, _hg.StopTriggerSource);
            Assert.Equal(2500u, _hg.StopTriggerDelay);
            Assert.Equal(PolarityType.PositiveVoltage, _hg.StopTriggerPolarity);
        }

        [Fact]
        public void UplinkCaptureDuringPlayRefusesTriggerSettings()
        {
            // Start without OperatingState plays without arming a run. While playing, an active
            // uplink capture makes the trigger setters throw and leaves both model and driver
            // unchanged.
            _tm.Start();
            _uplink.OperatingState = true;

            Assert.Throws<ApplicationException>(delegate { _tm.StartTriggerDelay = 5; });
            Assert.Equal(0u, _tm.StartTriggerDelay);
            Assert.Equal(0u, _hg.StartTriggerDelay);
        }

        [Fact]
        public void StatusPaneShowsMeasuredTimeAndUncertainty()
        {
            // The defaults read link 0, rate 0, start source index 0 and stop source index 1, so
            // the uncertainty is 0*8 + 0*4 + 0*2 + 1 + 1 = 2 ns.
            Assert.Equal("0 ns", StatusValue("Measured Time"));
            Assert.Equal("2.00 ns", StatusValue("Time Measurement Uncertainty"));

            _tm.StopTriggerSource = TriggerSource.TimeMuxerInputCommand;
            // The stop source is now index 0, giving 0 + 0 + 1 = 1 ns; the status follows each
            // source change without a run.
            Assert.Equal("1.00 ns", StatusValue("Time Measurement Uncertainty"));

            _tm.StartTriggerSource = TriggerSource.UplinkGatedIdle;
            // Start source 1 and stop source 0 give 2 + 0 + 1 = 3 ns.
            Assert.Equal("3.00 ns", StatusValue("Time Measurement Uncertainty"));
        }

        [Fact]
        public void TriggerLookupsUseDriverLinkAndRate()
        {
            // Link 0 and rate 0 give d = 1 for the start trigger and d = 2 for the stop trigger;
            // the last argument compares to 15 decimal places.
            Assert.Equal(1e-6, _tm.GetTriggerDelay(TriggerDelayPair.StartTrigger), 15);
            Assert.Equal(2e-6, _tm.GetTriggerDelay(TriggerDelayPair.StopTrigger), 15);
            Assert.Equal(1e-9, _tm.GetTriggerUncertainty(TriggerDelayPair.StartTrigger), 15);
            Assert.Equal(2e-9, _tm.GetTriggerUncertainty(TriggerDelayPair.StopTrigger), 15);
        }

        [Fact]
        public void TimingMeasurementRunShowsResult()
        {
            _tm.StartTriggerDelay = 1000;
            _tm.StopTriggerDelay = 2500;
            _tm.OperatingState = true;

            // The first Start arms the run and posts the start message. The second Start sees the
            // run complete, stores 2500 - 1000 = 1500 ns, posts the completion message and clears
            // OperatingState.
            _tm.Start();
            Assert.Equal("Timing measurement started", ((Message)_messages.Messages[0]).Text);

            _tm.Start();
            Assert.Equal(1.5e-6, _tm.MeasuredTime, 12);
            Assert.Equal("1500 ns", StatusValue("Measured Time"));
            Assert.Equal("Timing measurement completed", ((Message)_messages.Messages[1]).Text);
            Assert.False(_tm.OperatingState);
            _tm.Stop();
        }

        [Fact]
        public void CompletionNotifiesEverySubscriberAsynchronously()
        {
            // A subscriber records a result only when it is called off this thread, so the two
            // entries show that delivery is asynchronous.
            int testThread = Thread.CurrentThread.ManagedThreadId;
            ArrayList results = ArrayList.Synchronized(new ArrayList());
            // Counts all three calls, so Wait succeeds only if the throwing subscriber does not
            // keep the next subscriber from running.
            CountdownEvent done = new CountdownEvent(3);
            TMCompletedHandler subscriber = delegate(object sender, TMCompletedEventArgs e)
            {
                if (Thread.CurrentThread.ManagedThreadId != testThread)
                {
                    results.Add(Math.Round(e.GetResult() * 1e9));
                }
                done.Signal();
            };
            _tm.OnTMCompleted += subscriber;
            _tm.OnTMCompleted += delegate(object sender, TMCompletedEventArgs e)
            {
                done.Signal();
                throw new InvalidOperationException();
            };
            _tm.OnTMCompleted += subscriber;
            _tm.StartTriggerDelay = 1000;
            _tm.StopTriggerDelay = 2500;
            _tm.OperatingState = true;
            _tm.Start();
            _tm.Start();

            // Times out after 10 s. The two entries come from the two registrations of the same
            // subscriber, each rounding 1.5e-6 s to 1500 ns.
            Assert.True(done.Wait(10000));
            Assert.Equal(new object[] { 1500.0, 1500.0 }, results.ToArray());
            // A failing subscriber must not bring the process down once its call is ended.
            Thread.Sleep(500);
        }

        [Fact]
        public void SettingsFileSavesAndOpens()
        {
            _tm.StartTriggerDelay = 1000;
            _tm.StopTriggerSource = TriggerSource.TimeMuxerInputCommand;
            _tm.StopTriggerDelay = 2500;
            _tm.StopTriggerPolarity = PolarityType.PositiveVoltage;
            _tm.MeasuredTime = 1e-6;
            XmlSerializer serializer = new XmlSerializer(typeof(TMModel));
            StringWriter xml = new StringWriter();
            // Serializes to a string rather than a file, so the XML can be checked and then read
            // back.
            serializer.Serialize(xml, _tm.ControllerModel);

            Assert.Contains("<StartTriggerDelay>1000</StartTriggerDelay>", xml.ToString());
            Assert.Contains("<StopTriggerSource>TimeMuxerInputCommand</StopTriggerSource>", xml.ToString());
            // Neither the measured time nor the dirty flag is written to a saved settings file.
            Assert.DoesNotContain("MeasuredTime", xml.ToString());
            Assert.DoesNotContain("IsDirty", xml.ToString());

            TMController opened = NewController();
            HgSimulated driver = DriverOf(opened);
            // Same order as Main: copy the loaded model in and then call PostLoad, which the test
            // expects to push the settings to the driver.
            opened.ControllerModel.Copy((TMModel)serializer.Deserialize(new StringReader(xml.ToString())));
            opened.PostLoad();

            Assert.Equal(1000u, driver.StartTriggerDelay);
            Assert.Equal(TriggerSource.TimeMuxerInputCommand, driver.StopTriggerSource);
            Assert.Equal(2500u, driver.StopTriggerDelay);
            Assert.Equal(PolarityType.PositiveVoltage, driver.StopTriggerPolarity);
            // Start and stop sources are both index 0 at link 0 and rate 0, giving 0 + 0 + 1 = 1
            // ns. Both controllers add to the shared status list, so index 3 depends on the order
            // in which statuses are added.
            Assert.Equal("1.00 ns", ((Status)_statuses.Statuses[3]).Value);
        }

        [Fact]
        public void ModuleCarriesAppVersion()
        {
            // Compares the assembly version with a fixed string, so this test must change whenever
            // the assembly version does.
            Assert.Equal("1.3.6.0", typeof(TMController).Assembly.GetName().Version.ToString());
        }
        #endregion operations

        #region rules
        [Fact]
        public void TriggerDelayAboveMaxIsRefused()
        {
            // MAX_DELAY itself is accepted and reaches the driver. One above it throws
            // ArgumentOutOfRangeException and leaves the previous value in both model and driver.
            _tm.StartTriggerDelay = TMController.MAX_DELAY;
            _tm.StopTriggerDelay = TMController.MAX_DELAY;
            Assert.Equal(TMController.MAX_DELAY, _hg.StartTriggerDelay);
            Assert.Equal(TMController.MAX_DELAY, _hg.StopTriggerDelay);

            Assert.Throws<ArgumentOutOfRangeException>(delegate { _tm.StartTriggerDelay = TMController.MAX_DELAY + 1; });
            Assert.Throws<ArgumentOutOfRangeException>(delegate { _tm.StopTriggerDelay = TMController.MAX_DELAY + 1; });
            Assert.Equal(TMController.MAX_DELAY, _tm.StartTriggerDelay);
            Assert.Equal(TMController.MAX_DELAY, _tm.StopTriggerDelay);
            Assert.Equal(TMController.MAX_DELAY, _hg.StopTriggerDelay);
        }

        [Fact]
        public void InterlocksFollowPlayUplinkAndCAndMReceive()
        {
            // Uplink capture alone, with no play started, does not block the settings.
            _uplink.OperatingState = true;
            _tm.StartTriggerDelay = 5;
            Assert.Equal(5u, _hg.StartTriggerDelay);
            _uplink.OperatingState = false;

            // While C&M receive is active, all six trigger setters and turning OperatingState on
            // are refused, and the driver's TriggerMode stays off.
            _tm.OnCAndMReceiveActiveChanged(this, new CAndMReceiveActiveChangedEventArgs(true));
            Assert.Throws<ApplicationException>(delegate { _tm.StartTriggerSource = TriggerSource.UplinkGatedIdle; });
            Assert.Throws<ApplicationException>(delegate { _tm.StartTriggerDelay = 6; });
            Assert.Throws<ApplicationException>(delegate { _tm.StartTriggerPolarity = PolarityType.PositiveVoltage; });
            Assert.Throws<ApplicationException>(delegate { _tm.StopTriggerSource = TriggerSource.TimeMuxerInputCommand; });
            Assert.Throws<ApplicationException>(delegate { _tm.StopTriggerDelay = 6; });
            Assert.Throws<ApplicationException>(delegate { _tm.StopTriggerPolarity = PolarityType.PositiveVoltage; });

            Assert.Throws<ApplicationException>(delegate { _tm.OperatingState = true; });
            Assert.False(_hg.TriggerMode);

            _tm.OnCAndMReceiveActiveChanged(this, new CAndMReceiveActiveChangedEventArgs(false));
            _tm.StartTriggerDelay = 6;
            Assert.Equal(6u, _hg.StartTriggerDelay);

            // A run armed before C&M receive began still completes during it.
            _tm.OperatingState = true;
            _tm.Start();
            _tm.OnCAndMReceiveActiveChanged(this, new CAndMReceiveActiveChangedEventArgs(true));
            _tm.Start();
            // Messages[1] is the completion message, which follows the start message at index 0.
            Assert.False(_tm.OperatingState);
            Assert.Equal("Timing measurement completed", ((Message)_messages.Messages[1]).Text);
        }

        [Fact]
        public void OperatingStateDuringPlayStartsAndStopsRun()
        {
            // IsTimingMeasurementCompleted reports here whether the driver is armed. Start arms it
            // only while OperatingState is true, and turning OperatingState off or calling Stop
            // disarms it.
            _tm.Start();
            Assert.False(_hg.IsTimingMeasurementCompleted());

            _tm.OperatingState = true;
            _tm.Start();
            Assert.True(_hg.IsTimingMeasurementCompleted());

            _tm.OperatingState = false;
            _tm.Start();
            Assert.False(_hg.IsTimingMeasurementCompleted());

            _tm.OperatingState = true;
            _tm.Start();
            _tm.Stop();
            Assert.False(_hg.IsTimingMeasurementCompleted());
        }

        [Fact]
        public void LookupsFollowDriverHandedIn()
        {
            // A driver handed in replaces the default one for the lookups. Link 1 and rate 0 give
            // a stop delay with d = 6, a start uncertainty with d = 5, and, with the default
            // sources, a measurement uncertainty of 8 + 0 + 0 + 1 + 1 = 10 ns.
            HgSimulated driver = new HgSimulated();
            driver.LinkSfp = 1;
            driver.LinkRate = 0;
            _tm.SetHardwareSystem(driver);

            Assert.Equal(6e-6, _tm.GetTriggerDelay(TriggerDelayPair.StopTrigger), 15);
            Assert.Equal(5e-9, _tm.GetTriggerUncertainty(TriggerDelayPair.StartTrigger), 15);
            Assert.Equal(10e-9, _tm.GetMeasurementUncertainty(), 15);
        }

        [Fact]
        public void MissingSettingsKeepDefaults()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TMModel));
            // Only one element is present, so the others keep the values a new TMModel has,
            // including UplinkGatedIdle as the stop source.
            TMModel m = (TMModel)serializer.Deserialize(new StringReader("<TMModel><StartTriggerDelay>7</StartTriggerDelay></TMModel>"));

            Assert.Equal(7u, m.StartTriggerDelay);
            Assert.False(m.OperatingState);
            Assert.Equal(TriggerSource.TimeMuxerInputCommand, m.StartTriggerSource);
            Assert.Equal(TriggerSource.UplinkGatedIdle, m.StopTriggerSource);
            Assert.Equal(0u, m.StopTriggerDelay);
            Assert.Equal(PolarityType.NegativeVoltage, m.StopTriggerPolarity);
        }

        [Fact]
        public void CopyKeepsMeasuredTimeAndRaisesOneEvent()
        {
            TMModel target = new TMModel();
            target.MeasuredTime = 1e-6;
            TMModel source = new TMModel();
            source.MeasuredTime = 2e-6;
            source.StopTriggerDelay = 2500;
            ArrayList events = new ArrayList();
            target.OnModelChanged += delegate(object sender, ModelEventArgs e) { events.Add(e.Type); };

            // Copy takes the settings but keeps the target's own MeasuredTime, and it raises a
            // single whole-model Properties event rather than one event per parameter.
            target.Copy(source);

            Assert.Equal(2500u, target.StopTriggerDelay);
            Assert.Equal(1e-6, target.MeasuredTime);
            Assert.Equal(new object[] { EventType.Properties }, events.ToArray());
        }
        #endregion rules
    }
}
