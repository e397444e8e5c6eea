// Stand-in for the Vixen 2 host's types, which no registry serves: only the members Skull Sequencer calls.
// Its fmod sends no sound; it keeps the time of the sound it plays.
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Vixen
{
    public enum LoadableDataLocation
    {
        Sequence,
        Application
    }

    public interface IPlugIn
    {
        string Name { get; }
        string Author { get; }
        string Description { get; }
    }

    public interface ILoadable : IPlugIn
    {
        LoadableDataLocation DataLocationPreference { get; }
        void Loading(XmlNode dataNode);
        void Unloading();
    }

    public interface IAddIn : ILoadable
    {
        bool Execute(EventSequence sequence);
    }

    public class Audio
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public int Duration { get; set; }
    }

    public class EventSequence
    {
        public Audio Audio { get; set; }
        public int AudioDeviceIndex { get; set; }
        public byte[,] EventValues { get; set; }
        public int EventPeriod { get; set; }

        public int TotalEventPeriods
        {
            get { return EventValues.GetLength(1); }
        }
    }

    public static class Paths
    {
        public static readonly string AudioPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Audio");
    }

    public class SoundChannel
    {
        internal readonly Stopwatch Clock = new Stopwatch();

        public uint Position
        {
            get { return (uint)Clock.ElapsedMilliseconds; }
        }

        public bool Paused
        {
            get { return !Clock.IsRunning; }
            set
            {
                if (value)
                {
                    Clock.Stop();
                }
                else
                {
                    Clock.Start();
                }
            }
        }
    }

    public class fmod
    {
        public static fmod GetInstance(int deviceIndex)
        {
            return new fmod();
        }

        public SoundChannel LoadSound(string fileName, SoundChannel channel)
        {
            return channel ?? new SoundChannel();
        }

        public void Play(SoundChannel channel)
        {
            channel.Clock.Restart();
        }

        public void Stop(SoundChannel channel)
        {
            channel.Clock.Reset();
        }
    }
}
