// Stands in for the Java side of the WebRTC bindings' org.webrtc.MediaCodecVideoEncoder (WebRTC's Android video encoder,
// a jar that can't be had here), with only the members the bindings call: the hardware codec queries, answered from the
// phone's codec list as WebRTC answers them (an encoder of the type from a chip maker it trusts, with a colour format
// it can feed), the disable calls, the error callback, the VP8 encoder's properties, and the encoder's enums.
using System.Collections.Generic;
using System.Linq;
using Android.Media;
using Java.Interop;

namespace Platform.WebRtc
{
    [JavaClass("org/webrtc/MediaCodecVideoEncoder")]
    sealed class MediaCodecVideoEncoder : JavaObject
    {
        const string Vp8 = "video/x-vnd.on2.vp8", Vp9 = "video/x-vnd.on2.vp9", H264 = "video/avc";
        static readonly string[] vp8Makers = { "OMX.qcom.", "OMX.Exynos.", "OMX.Intel." }, vp9Makers = { "OMX.qcom.", "OMX.Exynos." },
            h264Makers = { "OMX.qcom.", "OMX.Exynos." }, h264HighProfileMakers = { "OMX.Exynos." };
        static readonly int[] byteBufferColors = { 19, 21, 0x7FA30C00, 0x7FA30C04 }, surfaceColors = { 0x7F000789 };
        static readonly HashSet<string> hwEncoderDisabledTypes = new HashSet<string>();
        static object errorCallback;

        public MediaCodecVideoEncoder() { }

        /// <summary>The phone's hardware encoder of a type, and the first colour format of the list it takes; null when none.</summary>
        static (MediaCodecInfo codec, int color)? findHwEncoder(string mime, string[] makers, int[] colors)
        {
            if (hwEncoderDisabledTypes.Contains(mime)) return null;
            foreach (var codec in new MediaCodecList(MediaCodecListKind.RegularCodecs).GetCodecInfos())
                if (codec.IsEncoder && codec.GetSupportedTypes().Contains(mime) && makers.Any(codec.Name.StartsWith))
                    foreach (int color in colors)
                        if (codec.GetCapabilitiesForType(mime).ColorFormats.Contains(color)) return (codec, color);
            return null;
        }

        public static bool isVp8HwSupported() => findHwEncoder(Vp8, vp8Makers, byteBufferColors) != null;
        public static bool isVp9HwSupported() => findHwEncoder(Vp9, vp9Makers, byteBufferColors) != null;
        public static bool isH264HwSupported() => findHwEncoder(H264, h264Makers, byteBufferColors) != null;
        public static bool isH264HighProfileHwSupported() => findHwEncoder(H264, h264HighProfileMakers, byteBufferColors) != null;
        public static bool isVp8HwSupportedUsingTextures() => findHwEncoder(Vp8, vp8Makers, surfaceColors) != null;
        public static bool isVp9HwSupportedUsingTextures() => findHwEncoder(Vp9, vp9Makers, surfaceColors) != null;
        public static bool isH264HwSupportedUsingTextures() => findHwEncoder(H264, h264Makers, surfaceColors) != null;
        public static void disableVp8HwCodec() => hwEncoderDisabledTypes.Add(Vp8);
        public static void disableVp9HwCodec() => hwEncoderDisabledTypes.Add(Vp9);
        public static void disableH264HwCodec() => hwEncoderDisabledTypes.Add(H264);
        /// <summary>
        /// The callback is only stored, and nothing here calls it, whereas WebRTC's encoder calls
        /// it when the hardware codec fails.
        /// </summary>
        public static void setErrorCallback(object callback) => errorCallback = callback;

        public static EncoderProperties vp8HwEncoderProperties()
        {
            var found = findHwEncoder(Vp8, vp8Makers, byteBufferColors);
            if (found == null) return null;
            var (codec, color) = found.Value;
            return new EncoderProperties(codec.Name, color, codec.Name.StartsWith("OMX.Exynos.") ? BitrateAdjustmentType.DYNAMIC_ADJUSTMENT : BitrateAdjustmentType.NO_ADJUSTMENT);
        }
    }

    [JavaClass("org/webrtc/MediaCodecVideoEncoder$EncoderProperties")]
    sealed class EncoderProperties : JavaObject
    {
        public EncoderProperties(string codecName, int colorFormat, object bitrateAdjustmentType)
        {
            Fields["codecName"] = codecName;
            Fields["colorFormat"] = colorFormat;
            Fields["bitrateAdjustmentType"] = bitrateAdjustmentType;
        }
    }

    [JavaClass("org/webrtc/MediaCodecVideoEncoder$BitrateAdjustmentType")]
    sealed class BitrateAdjustmentType : JavaEnum
    {
        public static readonly BitrateAdjustmentType NO_ADJUSTMENT = new BitrateAdjustmentType("NO_ADJUSTMENT"),
            FRAMERATE_ADJUSTMENT = new BitrateAdjustmentType("FRAMERATE_ADJUSTMENT"), DYNAMIC_ADJUSTMENT = new BitrateAdjustmentType("DYNAMIC_ADJUSTMENT");
        BitrateAdjustmentType(string name) : base(name) { }
    }

    [JavaClass("org/webrtc/MediaCodecVideoEncoder$VideoCodecType")]
    sealed class VideoCodecType : JavaEnum
    {
        public static readonly VideoCodecType VIDEO_CODEC_VP8 = new VideoCodecType("VIDEO_CODEC_VP8"),
            VIDEO_CODEC_VP9 = new VideoCodecType("VIDEO_CODEC_VP9"), VIDEO_CODEC_H264 = new VideoCodecType("VIDEO_CODEC_H264");
        VideoCodecType(string name) : base(name) { }
    }

    [JavaClass("org/webrtc/MediaCodecVideoEncoder$H264Profile")]
    sealed class H264Profile : JavaEnum
    {
        public static readonly H264Profile CONSTRAINED_BASELINE = new H264Profile("CONSTRAINED_BASELINE"), BASELINE = new H264Profile("BASELINE"),
            MAIN = new H264Profile("MAIN"), CONSTRAINED_HIGH = new H264Profile("CONSTRAINED_HIGH"), HIGH = new H264Profile("HIGH");
        H264Profile(string name) : base(name) { }
        public int getValue() => Ordinal;
    }
}
