/*
 * Drives the WebRTC audio manager and the hardware video encoder queries through their Java
 * bindings. A listener collects each device change as text in the form "selected: all devices".
 * Device names are sorted in that text and in Names, so each check compares against a fixed
 * string. Each test calls Start before it selects a device and calls Stop at the end. The encoder
 * checks depend on the codecs this device reports.
 */
using System.Collections.Generic;
using System.Linq;
using Org.Webrtc;
using Org.Webrtc.Apprtc;
using Xunit;
using Device = Org.Webrtc.Apprtc.AppRTCAudioManager.AudioDevice;

namespace ZendeTo.Tests
{
    [Collection("backend")]
    public class WebRtcTests
    {
        /// <summary>
        /// It derives from Java.Lang.Object so the Java manager can call it as its events
        /// interface.
        /// </summary>
        class Events : Java.Lang.Object, AppRTCAudioManager.IAudioManagerEvents
        {
            public readonly List<string> Changes = new List<string>();
            /// <summary>
            /// Each change is stored as one string. For example, selecting the speaker with both
            /// devices present gives "SPEAKER_PHONE: EARPIECE,SPEAKER_PHONE".
            /// </summary>
            public void OnAudioDeviceChanged(Device device, ICollection<Device> devices)
                => Changes.Add(device + ": " + string.Join(",", devices.Select(d => d.ToString()).OrderBy(s => s)));
        }

        /// <summary>
        /// Sorting makes the check independent of the order the set returns.
        /// </summary>
        static string Names(IEnumerable<Device> devices) => string.Join(",", devices.Select(d => d.ToString()).OrderBy(s => s));

        // Job 30: the audio manager's devices and the switch to the speaker phone told through the events; the codec queries and a disable
        [Fact]
        public void AudioDevicesSpeakerSwitchAndCodecQueries()
        {
            var audio = AppRTCAudioManager.Create(Android.App.Application.Context);
            var events = new Events();
            audio.Start(events);
            Assert.True(audio.IsAMStart);
            Assert.Equal("EARPIECE,SPEAKER_PHONE", Names(audio.AudioDevices));
            Assert.Same(Device.Earpiece, audio.SelectedAudioDevice);
            Assert.True(audio.SelectAudioDevice(Device.SpeakerPhone));
            // Two changes are recorded: the earpiece chosen by Start, then the switch to the
            // speaker phone.
            Assert.Equal(new[] { "EARPIECE: EARPIECE,SPEAKER_PHONE", "SPEAKER_PHONE: EARPIECE,SPEAKER_PHONE" }, events.Changes);
            audio.Stop();
            Assert.False(audio.IsAMStart);

            Assert.True(MediaCodecVideoEncoder.IsH264HwSupported);
            Assert.False(MediaCodecVideoEncoder.IsVp9HwSupported);
            Assert.True(MediaCodecVideoEncoder.IsVp8HwSupported);
            Assert.Equal("OMX.qcom.video.encoder.vp8", MediaCodecVideoEncoder.Vp8HwEncoderProperties().CodecName);
            // After the disable, the VP8 query reports no support and the properties come back
            // null.
            MediaCodecVideoEncoder.DisableVp8HwCodec();
            Assert.False(MediaCodecVideoEncoder.IsVp8HwSupported);
            Assert.Null(MediaCodecVideoEncoder.Vp8HwEncoderProperties());
        }

        // A plugged headset takes over from the speaker phone and gives it back; enums and fields read back what Java holds
        [Fact]
        public void WiredHeadsetEnumsAndFields()
        {
            var context = Android.App.Application.Context;
            // The system audio service is used to fake a plugged or unplugged wired headset.
            var device = (Android.Media.AudioManager)context.GetSystemService(Android.Content.Context.AudioService);
            var audio = AppRTCAudioManager.Create(context);
            var events = new Events();
            audio.Start(events);
            audio.SelectAudioDevice(Device.SpeakerPhone);
            device.WiredHeadsetOn = true;
            // The manager sees the headset only when its state is updated. Afterwards the device
            // list holds the headset alone.
            audio.UpdateAudioDeviceState();
            Assert.Equal("WIRED_HEADSET: WIRED_HEADSET", events.Changes.Last());
            // The speaker phone can't be selected while the headset is plugged in.
            Assert.False(audio.SelectAudioDevice(Device.SpeakerPhone));
            device.WiredHeadsetOn = false;
            audio.UpdateAudioDeviceState();
            // Unplugging gives the selection back to the speaker phone chosen before.
            Assert.Same(Device.SpeakerPhone, audio.SelectedAudioDevice);
            audio.Stop();

            Assert.Equal(5, Device.Values().Length);
            Assert.Same(Device.Bluetooth, Device.ValueOf("BLUETOOTH"));
            var properties = new MediaCodecVideoEncoder.EncoderProperties("OMX.test", 21, MediaCodecVideoEncoder.BitrateAdjustmentType.DynamicAdjustment);
            // Appending to CodecName must read back, so the property writes through to the Java
            // object.
            properties.CodecName += ".encoder";
            Assert.Equal("OMX.test.encoder", properties.CodecName);
            Assert.Same(MediaCodecVideoEncoder.BitrateAdjustmentType.DynamicAdjustment, properties.BitrateAdjustmentType);
        }
    }
}
