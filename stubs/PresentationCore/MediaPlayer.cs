// Stand-in for WPF's media player (PresentationCore), which does not run under Mono: the members
// the buzzer of 002_BoardLib uses, handing the sound on to System.Media.SoundPlayer.
using System;
using System.IO;
using System.Media;
using System.Threading;

namespace System.Windows.Media
{
    /// <summary>
    /// Plays a WAV file on a thread of its own. MediaEnded is raised on that thread when the
    /// sound has played to its end, not when Stop or another Play ended it.
    /// </summary>
    public class MediaPlayer
    {
        private readonly object sync = new object();
        private byte[] wav;
        // The player of the sound being played (null when none) and its thread.
        private SoundPlayer sound;
        private Thread playing;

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
                byte[] data = File.ReadAllBytes(source.LocalPath);
                new SoundPlayer(new MemoryStream(data)).Load();
                wav = data;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot open {0}: {1}", source, ex.Message);
                wav = null;
            }
        }

        public void Play()
        {
            lock (sync)
            {
                StopSound();
                if (wav == null) return;
                SoundPlayer player = sound = new SoundPlayer(new MemoryStream(wav));
                playing = new Thread(() =>
                {
                    player.PlaySync();
                    if (Interlocked.CompareExchange(ref sound, null, player) == player)
                    {
                        EventHandler handler = MediaEnded;
                        if (handler != null) handler(this, EventArgs.Empty);
                    }
                }) { IsBackground = true };
                playing.Start();
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                StopSound();
            }
        }

        /// <summary>
        /// A Stop that comes before the player has begun is undone by its beginning, so it is
        /// repeated until the player's thread has ended.
        /// </summary>
        private void StopSound()
        {
            SoundPlayer player = Interlocked.Exchange(ref sound, null);
            if (player == null) return;
            do player.Stop(); while (!playing.Join(10));
        }
    }
}
