// Stand-in for Plugin.AudioRecorder: the phone's microphone records silence into a real WAV file for as
// long as the recording runs, stopping at TotalAudioTimeout when StopRecordingAfterTimeout is set.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using StandIn;

namespace Plugin.AudioRecorder
{
    public class AudioRecorderService
    {
        const int SampleRate = 8000;
        DateTime started;
        Phone phone;
        TaskCompletionSource<string> recording;
        Timer timeout;

        /// <summary>
        /// This stub stores StopRecordingOnSilence but never reads it, so only StopRecording or the
        /// timeout ends a recording; Plugin.AudioRecorder stops after a stretch of silence when it
        /// is set.
        /// </summary>
        public bool StopRecordingOnSilence { get; set; }
        public bool StopRecordingAfterTimeout { get; set; }
        public TimeSpan TotalAudioTimeout { get; set; }
        public bool IsRecording => recording != null;

        string FilePath => Path.Combine(phone.DataDir, "cache", "ARS_recording.wav");

        public Task<Task<string>> StartRecording()
        {
            started = DateTime.UtcNow;
            phone = Phone.Current;
            recording = new TaskCompletionSource<string>();
            var recordTask = recording.Task;
            if (StopRecordingAfterTimeout)
                timeout = new Timer(_ => StopRecording(), null, TotalAudioTimeout, Timeout.InfiniteTimeSpan);
            phone.Event("microphone recording");
            return Task.FromResult(recordTask);
        }

        public Task StopRecording(bool continueProcessing = true)
        {
            var done = Interlocked.Exchange(ref recording, null);
            if (done == null) return Task.CompletedTask;
            timeout?.Dispose();
            var seconds = Math.Min((DateTime.UtcNow - started).TotalSeconds,
                StopRecordingAfterTimeout ? TotalAudioTimeout.TotalSeconds : double.MaxValue);
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            WriteSilence(FilePath, (int)(seconds * SampleRate));
            phone.Event($"microphone stopped after {seconds:0.0} s");
            done.SetResult(continueProcessing ? FilePath : null);
            return Task.CompletedTask;
        }

        static void WriteSilence(string path, int samples)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + samples * 2); w.Write("WAVEfmt ".ToCharArray());
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(SampleRate); w.Write(SampleRate * 2);
                w.Write((short)2); w.Write((short)16); w.Write("data".ToCharArray()); w.Write(samples * 2);
                w.Write(new byte[samples * 2]);
            }
        }
    }
}
