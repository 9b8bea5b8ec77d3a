// Stand-in for Plugin.SimpleAudioPlayer: the phone's speaker, shown as text (loaded, playing, stopped).
using System.IO;
using StandIn;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(Stream audioStream);
        void Play();
        void Stop();
    }

    public class CrossSimpleAudioPlayer : ISimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new CrossSimpleAudioPlayer();

        double length;

        public bool Load(Stream audioStream)
        {
            if (audioStream == null) return false;
            var data = new MemoryStream();
            audioStream.CopyTo(data);
            length = Phone.AudioLength(data.ToArray());
            Phone.Current.Event($"speaker loaded a sound of {length:0.0} s");
            return true;
        }

        /// <summary>
        /// Nothing is played. Play and Stop only log an event.
        /// </summary>
        public void Play() => Phone.Current.Event($"speaker playing ({length:0.0} s)");

        public void Stop() => Phone.Current.Event("speaker stopped");
    }
}
