// Stand-in for WPF's media player (PresentationCore), which does not run under Mono: the members
// the buzzer of 002_BoardLib uses, handing the sound on to System.Media.SoundPlayer.
using System;
using System.IO;
using System.Media;
using System.Threading;

namespace System.Windows.Media
{
    /// <summary>
    /// Plays a WAV file. MediaEnded is raised on a worker thread once the sound's length has
    /// passed, unless Stop or another Play came first.
    /// </summary>
    public class MediaPlayer
    {
        private readonly object sync = new object();
        private SoundPlayer sound;
        private TimeSpan length;
        // Set by Stop or the next Play, so that the wait for the end of this playing gives up.
        private ManualResetEvent playing;

        public event EventHandler MediaEnded;

        /// <summary>
        /// SoundPlayer cannot seek: playing always starts at the beginning of the sound.
        /// </summary>
        public TimeSpan Position { get; set; }

        /// <summary>
        /// A file that cannot be read is reported on the console and leaves the player silent, as
        /// the media player reports a failed opening instead of throwing.
        /// </summary>
        public void Open(Uri source)
        {
            Stop();
            try
            {
                byte[] wav = File.ReadAllBytes(source.LocalPath);
                length = WavLength(wav);
                sound = new SoundPlayer(new MemoryStream(wav));
                sound.Load();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot open {0}: {1}", source, ex.Message);
                sound = null;
            }
        }

        public void Play()
        {
            lock (sync)
            {
                if (sound == null) return;
                StopSound();
                sound.Play();
                ManualResetEvent stopped = playing = new ManualResetEvent(false);
                // A thread of its own: the sound's playing may keep the thread pool busy.
                new Thread(() => { if (!stopped.WaitOne(length)) OnEnded(stopped); }) { IsBackground = true }.Start();
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                StopSound();
            }
        }

        private void StopSound()
        {
            if (playing != null)
            {
                playing.Set();
                playing = null;
            }
            if (sound != null) sound.Stop();
        }

        private void OnEnded(ManualResetEvent stopped)
        {
            lock (sync)
            {
                if (stopped != playing) return;
                StopSound();
            }
            EventHandler handler = MediaEnded;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The playing time of a RIFF WAVE file: the size of its data chunk over the byte rate of
        /// its fmt chunk.
        /// </summary>
        private static TimeSpan WavLength(byte[] wav)
        {
            int byteRate = 0;
            for (int pos = 12; pos + 8 <= wav.Length; )
            {
                string id = System.Text.Encoding.ASCII.GetString(wav, pos, 4);
                int size = BitConverter.ToInt32(wav, pos + 4);
                if (id == "fmt ") byteRate = BitConverter.ToInt32(wav, pos + 16);
                if (id == "data" && byteRate > 0) return TimeSpan.FromSeconds(size / (double)byteRate);
                // Chunks are padded to an even size.
                pos += 8 + size + (size & 1);
            }
            throw new InvalidDataException("not a WAV file");
        }
    }
}
