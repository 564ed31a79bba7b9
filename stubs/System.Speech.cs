// Stand-in for System.Speech, which Mono lacks: SpeechSynthesizer hands the text on to Debian's
// espeak-ng, which speaks it on the default audio device.
using System.Diagnostics;

namespace System.Speech.Synthesis
{
    public class SpeechSynthesizer : IDisposable
    {
        public void SetOutputToDefaultAudioDevice()
        {
        }

        /// <summary>Speaks the text and returns when espeak-ng has ended.</summary>
        public void Speak(string textToSpeak)
        {
            var info = new ProcessStartInfo("espeak-ng", "-- \"" + textToSpeak.Replace("\"", "\\\"") + "\"") { UseShellExecute = false };
            using (var process = Process.Start(info))
                process.WaitForExit();
        }

        /// <summary>Nothing is held between calls: each Speak's espeak-ng has ended when it returns.</summary>
        public void Dispose()
        {
        }
    }
}
