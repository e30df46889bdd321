// Stands in for the Java side of the WebRTC bindings' org.webrtc.apprtc.AppRTCAudioManager (AppRTC's audio manager,
// a jar that can't be had here), with only the members the bindings call: the audio devices the phone offers as its
// AudioManager says (a wired headset, a bluetooth headset, else the speaker phone and the earpiece), start and stop,
// the default, user-selected and selected device, and AudioManagerEvents called back on the managed implementation.
using System.Collections.Generic;
using Android.Content;
using Android.Media;
using Java.Interop;

namespace Platform.WebRtc
{
    [JavaClass("org/webrtc/apprtc/AppRTCAudioManager$AudioDevice")]
    sealed class AudioDevice : JavaEnum
    {
        public static readonly AudioDevice SPEAKER_PHONE = new AudioDevice("SPEAKER_PHONE"), WIRED_HEADSET = new AudioDevice("WIRED_HEADSET"),
            EARPIECE = new AudioDevice("EARPIECE"), BLUETOOTH = new AudioDevice("BLUETOOTH"), NONE = new AudioDevice("NONE");
        AudioDevice(string name) : base(name) { }
    }

    [JavaClass("org/webrtc/apprtc/AppRTCAudioManager$AudioManagerState")]
    sealed class AudioManagerState : JavaEnum
    {
        public static readonly AudioManagerState UNINITIALIZED = new AudioManagerState("UNINITIALIZED"),
            PREINITIALIZED = new AudioManagerState("PREINITIALIZED"), RUNNING = new AudioManagerState("RUNNING");
        AudioManagerState(string name) : base(name) { }
    }

    [JavaClass("org/webrtc/apprtc/AppRTCAudioManager")]
    sealed class AppRTCAudioManager : JavaObject
    {
        const string OnAudioDeviceChanged = "(Lorg/webrtc/apprtc/AppRTCAudioManager$AudioDevice;Ljava/util/Set;)V";
        readonly AudioManager audioManager;
        AudioManagerState amState = AudioManagerState.UNINITIALIZED;
        object audioManagerEvents;
        bool savedIsSpeakerPhoneOn;
        // A phone has an earpiece, so a voice call starts on it.
        AudioDevice defaultAudioDevice = AudioDevice.EARPIECE, selectedAudioDevice = AudioDevice.NONE, userSelectedAudioDevice = AudioDevice.NONE;
        HashSet<object> audioDevices = new HashSet<object>();

        AppRTCAudioManager(Context context) { audioManager = (AudioManager)context.GetSystemService(Context.AudioService); }

        public static AppRTCAudioManager create(Context context) => new AppRTCAudioManager(context);

        public void start(object events)
        {
            if (amState == AudioManagerState.RUNNING) return;
            audioManagerEvents = events;
            amState = AudioManagerState.RUNNING;
            savedIsSpeakerPhoneOn = audioManager.SpeakerphoneOn;
            userSelectedAudioDevice = selectedAudioDevice = AudioDevice.NONE;
            audioDevices.Clear();
            updateAudioDeviceState();
        }

        public void stop()
        {
            if (amState != AudioManagerState.RUNNING) return;
            amState = AudioManagerState.UNINITIALIZED;
            audioManager.SpeakerphoneOn = savedIsSpeakerPhoneOn;
            audioManagerEvents = null;
        }

        public bool isAMStart() => amState == AudioManagerState.RUNNING;
        public HashSet<object> getAudioDevices() => new HashSet<object>(audioDevices);
        public AudioDevice getSelectedAudioDevice() => selectedAudioDevice;

        public bool setDefaultAudioDevice(AudioDevice device)
        {
            if (device != AudioDevice.SPEAKER_PHONE && device != AudioDevice.EARPIECE) return false;
            defaultAudioDevice = device;
            updateAudioDeviceState();
            return true;
        }

        public bool selectAudioDevice(AudioDevice device)
        {
            if (!audioDevices.Contains(device)) return false;
            userSelectedAudioDevice = device;
            updateAudioDeviceState();
            return true;
        }

        /// <summary>Reads the devices from the phone's audio state and selects one: the user's choice while it is there, else
        /// a bluetooth headset, a wired headset, the default; tells the events of a change.</summary>
        public void updateAudioDeviceState()
        {
            var devices = new HashSet<object>();
            if (audioManager.BluetoothScoOn) devices.Add(AudioDevice.BLUETOOTH);
            if (audioManager.WiredHeadsetOn) devices.Add(AudioDevice.WIRED_HEADSET);
            else { devices.Add(AudioDevice.SPEAKER_PHONE); devices.Add(AudioDevice.EARPIECE); }
            bool changed = !devices.SetEquals(audioDevices);
            audioDevices = devices;
            var device = devices.Contains(userSelectedAudioDevice) ? userSelectedAudioDevice : devices.Contains(AudioDevice.BLUETOOTH) ? AudioDevice.BLUETOOTH
                : devices.Contains(AudioDevice.WIRED_HEADSET) ? AudioDevice.WIRED_HEADSET : defaultAudioDevice;
            if (device == selectedAudioDevice && !changed) return;
            selectedAudioDevice = device;
            audioManager.SpeakerphoneOn = device == AudioDevice.SPEAKER_PHONE;
            if (audioManagerEvents != null)
                Jvm.Callback(audioManagerEvents, "onAudioDeviceChanged", OnAudioDeviceChanged, device, new HashSet<object>(devices));
        }
    }
}
