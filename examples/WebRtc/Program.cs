// Example of the WebRTC bindings (002_Multiplatform): the audio manager on the device's context, started with an
// events implementation, its devices and a switch to the speaker phone; then the hardware video encoders.
using System;
using System.Collections.Generic;
using System.Linq;
using Org.Webrtc;
using Org.Webrtc.Apprtc;

namespace WebRtcExample
{
    /// <summary>
    /// Handed to the audio manager's Start, which reports device changes through
    /// OnAudioDeviceChanged. It derives from Java.Lang.Object because Xamarin.Android needs that of
    /// C# classes implementing bound Java interfaces.
    /// </summary>
    class AudioEvents : Java.Lang.Object, AppRTCAudioManager.IAudioManagerEvents
    {
        public void OnAudioDeviceChanged(AppRTCAudioManager.AudioDevice device, ICollection<AppRTCAudioManager.AudioDevice> devices)
            => Console.WriteLine("Audio device changed to " + device + " (devices: " + Program.List(devices) + ")");
    }

    static class Program
    {
        /// <summary>
        /// Sorts the items' strings before joining them with commas, so the printed order does not
        /// depend on the collection's order: items printing as b and a give "a, b", and an empty
        /// collection gives an empty string.
        /// </summary>
        public static string List(IEnumerable<Java.Lang.Object> items) => string.Join(", ", items.Select(i => i.ToString()).OrderBy(s => s));

        /// <summary>
        /// Main calls this before and after DisableVp8HwCodec, so the two printouts can be
        /// compared.
        /// </summary>
        static void Codecs()
        {
            Console.WriteLine("Hardware encoders: VP8 " + MediaCodecVideoEncoder.IsVp8HwSupported + ", VP9 " + MediaCodecVideoEncoder.IsVp9HwSupported
                + ", H.264 " + MediaCodecVideoEncoder.IsH264HwSupported + ", H.264 high profile " + MediaCodecVideoEncoder.IsH264HighProfileHwSupported
                + ", VP8 from textures " + MediaCodecVideoEncoder.IsVp8HwSupportedUsingTextures);
            var vp8 = MediaCodecVideoEncoder.Vp8HwEncoderProperties();
            // A null properties result prints as none instead of reading its fields.
            Console.WriteLine("VP8 encoder: " + (vp8 == null ? "none" : vp8.CodecName + ", colour format " + vp8.ColorFormat + ", " + vp8.BitrateAdjustmentType));
        }

        static void Main()
        {
            var audio = AppRTCAudioManager.Create(Android.App.Application.Context);
            // Device changes reported from here until Stop print through AudioEvents.
            audio.Start(new AudioEvents());
            Console.WriteLine("Audio manager started: " + audio.IsAMStart + "; devices: " + List(audio.AudioDevices) + "; selected: " + audio.SelectedAudioDevice);
            Console.WriteLine("Select the speaker phone: " + audio.SelectAudioDevice(AppRTCAudioManager.AudioDevice.SpeakerPhone));
            audio.Stop();
            Console.WriteLine("Audio manager started: " + audio.IsAMStart);

            Codecs();
            Console.WriteLine("Disable the VP8 hardware codec");
            MediaCodecVideoEncoder.DisableVp8HwCodec();
            Codecs();
        }
    }
}
