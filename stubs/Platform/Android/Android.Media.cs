// Stands in for Android.Media: MediaPlayer, MediaRecorder, AudioManager, Ringtone(Manager), MediaMetadataRetriever,
// and the phone's media codec list (MediaCodecList, MediaCodecInfo) that the WebRTC stand-in reads.
// Nothing makes a sound: players keep their state, print what they play and complete after the clip's length;
// the recorder writes a small file that records how long it recorded.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Platform;

namespace Android.Media
{
    public enum AudioSource { Default = 0, Mic = 1, VoiceCommunication = 7 }
    public enum OutputFormat { Default = 0, ThreeGpp = 1, Mpeg4 = 2 }
    public enum AudioEncoder { Default = 0, AmrNb = 1, Aac = 3 }
    public enum MetadataKey { Duration = 9 }
    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4 }

    /// <summary>The recordings' content: their length.</summary>
    internal static class Clip
    {
        public const int DefaultMs = 3000;

        public static byte[] Make(long ms) => Encoding.ASCII.GetBytes("stand-in recording; duration-ms=" + ms + "\n");

        public static int DurationOf(byte[] data)
        {
            var m = Regex.Match(Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 200)), @"duration-ms=(\d+)");
            return m.Success ? int.Parse(m.Groups[1].Value) : DefaultMs;
        }

        public static int DurationOf(string source)
        {
            try
            {
                if (source.StartsWith("http://") || source.StartsWith("https://"))
                {
                    using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                    return DurationOf(http.GetByteArrayAsync(source).Result);
                }
                if (File.Exists(source)) return DurationOf(File.ReadAllBytes(source));
            }
            catch (Exception) { }
            return DefaultMs;
        }
    }

    public class MediaPlayer : Java.Lang.Object
    {
        string source;
        int duration;
        bool playing;
        DateTime startedAt;
        int positionAtStart;
        int generation;

        public event EventHandler Completion;
        /// <summary>
        /// Never raised in this stub; Android raises Error on playback failures and Info on status
        /// changes.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<InfoEventArgs> Info;

        public class ErrorEventArgs : EventArgs { public bool Handled { get; set; } }
        public class InfoEventArgs : EventArgs { public bool Handled { get; set; } }

        public int Duration => duration;
        public int CurrentPosition => playing ? Math.Min(duration, positionAtStart + (int)(DateTime.UtcNow - startedAt).TotalMilliseconds) : positionAtStart;

        public void SetDataSource(string path) => source = path;
        /// <summary>
        /// Offset and length are ignored here; Android plays only that slice of the file.
        /// </summary>
        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) => source = "asset " + fd.Name;

        public void Prepare()
        {
            if (source == null) throw new Java.Lang.IllegalStateException("no data source");
            duration = source.StartsWith("asset ") ? Clip.DefaultMs : Clip.DurationOf(source);
            positionAtStart = 0;
        }

        /// <summary>
        /// No state is checked: Start before Prepare plays a zero-length clip that completes at
        /// once, where Android reports an error.
        /// </summary>
        public void Start()
        {
            playing = true;
            startedAt = DateTime.UtcNow;
            Phone.Print("playing " + source);
            var g = ++generation;
            var left = Math.Max(0, duration - positionAtStart);
            System.Threading.Tasks.Task.Delay(left).ContinueWith(_ => MainThread.Post(() =>
            {
                if (g != generation || !playing) return;
                playing = false;
                positionAtStart = duration;
                Phone.Print("finished playing " + source);
                Completion?.Invoke(this, EventArgs.Empty);
            }));
        }

        public void Pause()
        {
            if (!playing) return;
            positionAtStart = CurrentPosition;
            playing = false;
            generation++;
            Phone.Print("paused " + source);
        }

        /// <summary>
        /// Start may follow Stop directly here, resuming at the kept position; Android requires
        /// Prepare in between.
        /// </summary>
        public void Stop()
        {
            if (playing) Phone.Print("stopped " + source);
            playing = false;
            generation++;
        }

        public void SeekTo(int msec)
        {
            positionAtStart = Math.Max(0, Math.Min(duration, msec));
            if (playing) { generation++; Start(); }
        }

        public void Reset() { Stop(); source = null; duration = 0; positionAtStart = 0; }
        public void Release() { Stop(); }
    }

    public class MediaRecorder : Java.Lang.Object
    {
        string output;
        DateTime startedAt;
        bool recording;

        /// <summary>
        /// These settings are ignored, and Stop writes a short text file instead of encoded audio
        /// as Android does.
        /// </summary>
        public void SetAudioSource(AudioSource source) { }
        public void SetOutputFormat(OutputFormat format) { }
        public void SetAudioEncoder(AudioEncoder encoder) { }
        public void SetOutputFile(string path) => output = path;
        public void Prepare() { if (output == null) throw new Java.Lang.IllegalStateException("no output file"); }

        public void Start()
        {
            recording = true;
            startedAt = DateTime.UtcNow;
            Phone.Print("recording to " + Path.GetFileName(output));
        }

        public void Stop()
        {
            if (!recording) throw new Java.Lang.IllegalStateException("not recording");
            recording = false;
            var ms = (long)(DateTime.UtcNow - startedAt).TotalMilliseconds;
            File.WriteAllBytes(output, Clip.Make(ms));
            Phone.Print("recorded " + Path.GetFileName(output) + " (" + ms / 1000.0 + " s)");
        }

        public void Reset() { recording = false; }
        public void Release() { recording = false; }
    }

    public class MediaMetadataRetriever : Java.Lang.Object
    {
        string source;
        public void SetDataSource(string path) => source = path;
        public string ExtractMetadata(MetadataKey key) => key == MetadataKey.Duration ? Clip.DurationOf(source).ToString() : null;
    }

    public class AudioManager : Java.Lang.Object
    {
        bool speaker, mute;

        public bool SpeakerphoneOn
        {
            get => speaker;
            set { if (speaker != value) Phone.Print("speakerphone " + (value ? "on" : "off")); speaker = value; }
        }

        public bool MicrophoneMute
        {
            get => mute;
            set { if (mute != value) Phone.Print("microphone " + (value ? "muted" : "on")); mute = value; }
        }

        /// <summary>A wired headset is plugged in.</summary>
        public bool WiredHeadsetOn { get; set; }
        /// <summary>A bluetooth headset's audio link is up.</summary>
        public bool BluetoothScoOn { get; set; }
    }

    public enum MediaCodecListKind { RegularCodecs = 0, AllCodecs = 1 }

    /// <summary>The phone's codecs: its chip's (Qualcomm) hardware encoders and Android's software ones.</summary>
    public sealed class MediaCodecList
    {
        const int Yuv420Planar = 19, Yuv420SemiPlanar = 21, QcomPackedSemiPlanar32m = 0x7FA30C04, Surface = 0x7F000789;
        static readonly MediaCodecInfo[] codecs =
        {
            new MediaCodecInfo("OMX.qcom.video.encoder.avc", true, "video/avc", QcomPackedSemiPlanar32m, Yuv420SemiPlanar, Surface),
            new MediaCodecInfo("OMX.qcom.video.encoder.vp8", true, "video/x-vnd.on2.vp8", QcomPackedSemiPlanar32m, Yuv420SemiPlanar, Surface),
            new MediaCodecInfo("OMX.qcom.video.decoder.vp9", false, "video/x-vnd.on2.vp9", QcomPackedSemiPlanar32m),
            new MediaCodecInfo("OMX.google.vp9.encoder", true, "video/x-vnd.on2.vp9", Yuv420Planar, Surface),
        };
        /// <summary>
        /// The kind is ignored; every call returns the same fixed codecs instead of the device's
        /// own.
        /// </summary>
        public MediaCodecList(MediaCodecListKind kind) { }
        public MediaCodecInfo[] GetCodecInfos() => codecs;
    }

    public sealed class MediaCodecInfo
    {
        readonly string type;
        readonly int[] colorFormats;
        internal MediaCodecInfo(string name, bool encoder, string type, params int[] colorFormats) { Name = name; IsEncoder = encoder; this.type = type; this.colorFormats = colorFormats; }
        public string Name { get; }
        public bool IsEncoder { get; }
        public string[] GetSupportedTypes() => new[] { type };
        /// <summary>
        /// The type is ignored here, whereas Android throws for a type the codec does not support.
        /// </summary>
        public CodecCapabilities GetCapabilitiesForType(string type) => new CodecCapabilities { ColorFormats = colorFormats };

        public sealed class CodecCapabilities
        {
            public System.Collections.Generic.IList<int> ColorFormats { get; internal set; }
        }
    }

    public class Ringtone : Java.Lang.Object
    {
        readonly Android.Net.Uri uri;
        internal Ringtone(Android.Net.Uri uri) { this.uri = uri; }
        bool playing;
        public void Play() { playing = true; Phone.Print("ringing (" + uri + ")"); }
        public void Stop() { if (playing) Phone.Print("ringing stopped"); playing = false; }
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
            => Android.Net.Uri.Parse("content://settings/system/" + (type == RingtoneType.Ringtone ? "ringtone" : type == RingtoneType.Notification ? "notification_sound" : "alarm_alert"));

        public static Ringtone GetRingtone(Android.Content.Context context, Android.Net.Uri uri) => new Ringtone(uri);
    }
}
