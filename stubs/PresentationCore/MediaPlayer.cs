// Stand-in for WPF's media player (PresentationCore), which does not run under Mono: the members
// the buzzer of BoardLib uses, handing the sound on to System.Media.SoundPlayer.
using System;
using System.IO;
using System.Media;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.Windows.Media
{
    /// <summary>
    /// Plays a WAV file on a thread of its own. MediaEnded is raised on that thread when the
    /// sound has played to its end, not when Stop or another Play ended it. Where no sound can
    /// play, the thread waits for the Stop instead.
    /// </summary>
    public class MediaPlayer
    {
        [DllImport("libasound.so.2")]
        private static extern int snd_pcm_open(out IntPtr pcm, string name, int stream, int mode);
        [DllImport("libasound.so.2")]
        private static extern int snd_pcm_close(IntPtr pcm);

        // SoundPlayer plays on ALSA's default device; without one its PlaySync spins until stopped.
        private static readonly bool canPlay = CanPlay();
        private readonly ManualResetEvent stopped = new ManualResetEvent(false);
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
                stopped.Reset();
                SoundPlayer player = sound = new SoundPlayer(new MemoryStream(wav));
                playing = new Thread(() =>
                {
                    if (canPlay) player.PlaySync(); else stopped.WaitOne();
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
            stopped.Set();
            do player.Stop(); while (!playing.Join(10));
        }

        private static bool CanPlay()
        {
            try
            {
                IntPtr pcm;
                if (snd_pcm_open(out pcm, "default", 0, 0) != 0) return false;
                snd_pcm_close(pcm);
                return true;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }
    }
}
