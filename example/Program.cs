/*
 * Runs the Sequencer add-in outside its host. The XML file named by the first argument, or
 * data.xml, is loaded, or it starts with an empty SkullSequencer root, which is passed to Loading
 * before Execute and Unloading. An exception from Execute is only printed, so Unloading and the
 * save still run. Each channel's values are then printed on one line.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using SkullSequencer;
using Vixen;

namespace Example
{
    // Does the Vixen host's part, with the add-in's data node kept in data.xml
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : "data.xml";
            XmlDocument document = new XmlDocument();
            if (File.Exists(file))
            {
                document.Load(file);
            }
            else
            {
                document.AppendChild(document.CreateElement("SkullSequencer"));
            }

            EventSequence sequence = new EventSequence();
            sequence.Audio = new Audio { Name = "Example", FileName = "example.mp3", Duration = 10000 };
            sequence.EventPeriod = 100;
            // Duration 10000 over a period of 100 gives 100 columns per channel, which
            // TotalEventPeriods later reads back.
            sequence.EventValues = new byte[4, sequence.Audio.Duration / sequence.EventPeriod];

            Sequencer addIn = new Sequencer();
            addIn.Loading(document.DocumentElement);
            try
            {
                addIn.Execute(sequence);
            }
            catch (Exception e)
            {
                Console.WriteLine("Add-in error: " + e.Message);
            }
            addIn.Unloading();

            document.Save(file);
            for (int channel = 0; channel < sequence.EventValues.GetLength(0); channel++)
            {
                Console.WriteLine("Channel " + channel + ": " + string.Join(" ", Enumerable.Range(0, sequence.TotalEventPeriods).Select(p => sequence.EventValues[channel, p])));
            }
        }
    }
}
