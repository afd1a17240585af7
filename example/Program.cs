using System;
using System.IO;
using System.Xml.Serialization;
using Agilent.BasebandStudio.N5103;
using Agilent.BasebandStudio.N5103.CommonUtilities;
using Agilent.BasebandStudio.N5103.Link;
using Agilent.BasebandStudio.N5103.TimingMeasurement;
using Agilent.BasebandStudio.N5103.Uplink;

namespace TimingMeasurementExample
{
    /// <summary>
    /// Does the instrument program's part: builds the calibration tables, creates the controllers,
    /// opens a settings file when one is given, runs one timing measurement and prints the panes.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // One link and one rate. Correction lookup: [start source][stop source], index 1 is the
            // measurement uncertainty. Delay table: [start or stop trigger] = { delay, uncertainty }.
            double[][][][][] correctionLookup = new double[][][][][] { new double[][][][] { new double[][][] {
                new double[][] { new double[] { 0, 1.5e-9 }, new double[] { 0, 2.5e-9 } },
                new double[][] { new double[] { 0, 3.5e-9 }, new double[] { 0, 4.5e-9 } } } } };
            double[][][][] delayTable = new double[][][][] { new double[][][] { new double[][] {
                new double[] { 20e-9, 1e-9 }, new double[] { 30e-9, 2e-9 } } } };

            TMController tm = new TMController(new LinkController(), new UplinkController(),
                                               correctionLookup, delayTable);
            MessageMonitorModel messages = new MessageMonitorModel();
            StatusMonitorModel statuses = new StatusMonitorModel();
            tm.MessageMonitorModel = messages;
            tm.StatusMonitorModel = statuses;

            if (args.Length > 0)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TMModel));
                using (StreamReader reader = new StreamReader(args[0]))
                {
                    tm.ControllerModel.Copy((TMModel)serializer.Deserialize(reader));
                }
                tm.PostLoad();
            }

            tm.OperatingState = true;
            do
            {
                tm.Start();
            }
            while (tm.OperatingState);
            tm.Stop();

            foreach (Status s in statuses.Statuses)
            {
                Console.WriteLine(s.Name + ": " + s.Value);
            }
            foreach (Message m in messages.Messages)
            {
                Console.WriteLine(m.Text);
            }
        }
    }
}
