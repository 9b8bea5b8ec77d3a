namespace GalriRex.Interfaces
{
    /// <summary>
    /// Plays and stores the custom alarm recording through the platform.
    /// </summary>
    public interface IAudioService
    {
        void PreparePlayback();
        void PrepareRecording();
        void PlaySoundThroughSpeaker(string path, bool muteAudioFocus);
        void StopPlayback();
        void CopyRecordingToExternalStorage(string path);
        /// <summary>The length of the audio file in seconds.</summary>
        double GetDuration(string path);
    }
}
