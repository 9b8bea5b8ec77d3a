/*
 * Implements the audio service with Android's MediaPlayer. It keeps at most one playback player
 * and announces the sound's natural end through MessagingCenter.
 */
using System.IO;
using Android.Media;
using GalriRex.Droid.AndroidServices;
using GalriRex.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(AudioService))]
namespace GalriRex.Droid.AndroidServices
{
    /// <summary>
    /// Plays the custom recording through MediaPlayer and sends "PlaybackEnded" when it completes.
    /// </summary>
    public class AudioService : IAudioService
    {
        MediaPlayer _player;

        // iOS steps; Android needs none.
        public void PreparePlayback() { }

        public void PrepareRecording() { }

        public void PlaySoundThroughSpeaker(string path, bool muteAudioFocus)
        {
            // Stops and releases any earlier player, so a new sound never overlaps it.
            StopPlayback();
            _player = new MediaPlayer();
            _player.SetDataSource(path);
            // The message "PlaybackEnded" is sent with the service itself as sender; StopPlayback
            // does not trigger it.
            _player.Completion += (s, e) => MessagingCenter.Send<object>(this, "PlaybackEnded");
            _player.Prepare();
            _player.Start();
        }

        public void StopPlayback()
        {
            _player?.Stop();
            _player?.Release();
            _player = null;
        }

        public double GetDuration(string path)
        {
            var player = new MediaPlayer();
            player.SetDataSource(path);
            // Duration is in milliseconds, so 2500 gives 2.5 seconds.
            return player.Duration / 1000.0;
        }

        public void CopyRecordingToExternalStorage(string path)
        {
            var directory = Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath;
            // Copies into the app's external files folder under the same name, overwriting an
            // earlier copy.
            File.Copy(path, Path.Combine(directory, Path.GetFileName(path)), true);
        }
    }
}
