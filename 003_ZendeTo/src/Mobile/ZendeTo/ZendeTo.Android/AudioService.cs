/*
 * Plays audio from backend URLs and bundled assets through one static MediaPlayer, records
 * microphone audio to numbered files through a MediaRecorder, and switches the speakerphone and
 * the device ringtone. An instance state field records whether the service is idle, playing,
 * paused or recording. Play, PlayFromAssets and StartAudioRecording each call StopAnyActivity
 * before touching the player or recorder, so a new action first ends any playback or recording in
 * progress. When playback completes or fails, the player's own handlers release it, set the state
 * to idle and tell the registered delegate. Recording file names come from a static counter, so
 * GetRecordFileName and getRecordingDuration refer to the latest recording until a new recorder is
 * created.
 */
using System;
using System.IO;
using Android.Content;
using Android.OS;



[assembly: Xamarin.Forms.Dependency(typeof(ZendeTo.Droid.AudioService))]

namespace ZendeTo.Droid
{
    public class AudioService : IAudioService
    {
        /// <summary>
        /// Created by StartAudioRecording and released and cleared by StopRecording; null means no
        /// recorder exists.
        /// </summary>
        Android.Media.MediaRecorder _recorder;
        /// <summary>
        /// Base of every recording file name; GetRecordFileName appends the counter and the
        /// extension.
        /// </summary>
        string path = "";
        /// <summary>
        /// Static, so every AudioService instance shares one player; it is null after Stop, or
        /// after the Completion or Error handler has released it.
        /// </summary>
        static Android.Media.MediaPlayer _player;
        /// <summary>
        /// Static counter raised only when a new recorder is created, giving each recording session
        /// its own file number.
        /// </summary>
        static int id;
        IAudioServiceDelegate audioDelegate;
        /// <summary>
        /// Decides what Pause, Stop, StopRecording and StopAnyActivity act on; it belongs to the
        /// instance, while the player is static.
        /// </summary>
        AudioPlayerState audioPlayerState;

        public AudioService()
        {
            path = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/test";
        }

        /// <summary>
        /// Playback position in milliseconds, or 0 when no player exists.
        /// </summary>
        public int getCurrentTime()
        {
            if (_player == null)
            {
                return 0;
            }
            return _player.CurrentPosition;
        }

        /// <summary>
        /// Length of the loaded media in milliseconds, or 0 when no player exists.
        /// </summary>
        public int getDuration()
        {
            if (_player == null)
            {
                return 0;
            }
            return _player.Duration;
        }

        /// <summary>
        /// With id 2 this gives .../test2.3gpp; the name changes only when id does.
        /// </summary>
        public string GetRecordFileName()
        {
            return path + id + ".3gpp";
        }

        /// <summary>
        /// Only a playing player is paused; in any other state nothing changes, yet the method
        /// still returns true.
        /// </summary>
        public bool Pause()
        {
            if (audioPlayerState == AudioPlayerState.Playing)
            {
                _player.Pause();
                audioPlayerState = AudioPlayerState.Paused;
            }

            return true;
        }

        public bool Play(String url, bool remote = true)
        {

            // When playing or paused, Stop releases and clears the player, so the block below
            // builds a new one.
            StopAnyActivity();

            if (_player == null)
            {
                _player = new Android.Media.MediaPlayer();

                // The handler clears the shared player before calling PlayingFinished, so the
                // delegate already sees getCurrentTime and getDuration return 0.
                _player.Completion += (sender, e) =>
                {
                    audioPlayerState = AudioPlayerState.Idle;
                    _player.Reset();
                    _player.Release();
                    _player = null;
                    audioDelegate?.PlayingFinished();
                };

                // An error ends playback the same way as completion, so the delegate gets the same
                // PlayingFinished call in both cases.
                _player.Error += (sender, e) =>
                {
                    audioPlayerState = AudioPlayerState.Idle;
                    _player.Reset();
                    _player.Release();
                    _player = null;
                    audioDelegate?.PlayingFinished();
                };

                _player.Info += (object sender, Android.Media.MediaPlayer.InfoEventArgs e) =>
                {
                };
            }


            _player.SetDataSource(APICall.BackendRequestUrl(url));
            // Prepare is the synchronous form and blocks the calling thread until the remote
            // source is ready.
            _player.Prepare();


            _player.Start();
            audioPlayerState = AudioPlayerState.Playing;

            return true;
        }

        /// <summary>
        /// Same flow as Play, but the source is a file packed in the app's assets; the asset is
        /// opened before any current activity is stopped.
        /// </summary>
        public bool PlayFromAssets(string fileName)
        {
            // An asset descriptor covers a slice of the package file, which is why its offset and
            // length are passed to SetDataSource.
            Android.Content.Res.AssetFileDescriptor assetDescriptor = global::Android.App.Application.Context.Assets.OpenFd(fileName);

            StopAnyActivity();

            if (_player == null)
            {
                _player = new Android.Media.MediaPlayer();

                _player.Completion += (sender, e) =>
                {
                    audioPlayerState = AudioPlayerState.Idle;
                    _player.Reset();
                    _player.Release();
                    _player = null;
                    audioDelegate?.PlayingFinished();

                };

                _player.Error += (object sender, Android.Media.MediaPlayer.ErrorEventArgs e) =>
                {
                    audioPlayerState = AudioPlayerState.Idle;
                    _player.Reset();
                    _player.Release();
                    _player = null;
                    audioDelegate?.PlayingFinished();
                };

                _player.Info += (object sender, Android.Media.MediaPlayer.InfoEventArgs e) =>
                {
                };
            }


            _player.SetDataSource(assetDescriptor.FileDescriptor, assetDescriptor.StartOffset, assetDescriptor.Length);
            assetDescriptor.Close();
            _player.Prepare();


            _player.Start();

            Logger.Log(LogLevel.Info, "Setting Player state to Playing");
            audioPlayerState = AudioPlayerState.Playing;

            return true;
        }

        /// <summary>
        /// Returns the player to its uninitialized state without releasing it or changing
        /// audioPlayerState; a data source must be set again before it can play.
        /// </summary>
        public bool Reset()
        {
            if (_player == null)
            {
                return false;
            }
            _player.Reset();
            return true;
        }

        /// <summary>
        /// Jumps to msec milliseconds from the start of the loaded media; returns false when there
        /// is no player.
        /// </summary>
        public bool Seek(int msec)
        {
            if (_player == null)
            {
                return false;
            }
            _player.SeekTo(msec);
            return true;
        }

        /// <summary>
        /// The delegate receives PlayingFinished from the player's Completion and Error handlers; a
        /// null delegate is skipped there.
        /// </summary>
        public void SetDelegate(IAudioServiceDelegate dlg)
        {
            audioDelegate = dlg;
        }

        /// <summary>
        /// Changes the device audio route through the system AudioManager, not a setting of this
        /// player; both speaker methods always return true.
        /// </summary>
        public bool SetLoudSpeaker()
        {
            global::Android.Content.Context context = Android.App.Application.Context;
            Android.Media.AudioManager audioManager = (Android.Media.AudioManager)context.GetSystemService(Context.AudioService);
            audioManager.SpeakerphoneOn = true;
            return true;
        }

        public bool SetNormalSpeaker()
        {
            global::Android.Content.Context context = Android.App.Application.Context;
            Android.Media.AudioManager audioManager = (Android.Media.AudioManager)context.GetSystemService(Context.AudioService);
            audioManager.SpeakerphoneOn = false;
            return true;
        }

        public bool StartAudioRecording()
        {
            StopAnyActivity();

            if (_recorder == null)
            {
                _recorder = new Android.Media.MediaRecorder();
                // The first recording goes to test1; once StopRecording has released that
                // recorder, the next one goes to test2.
                id++;
            }

            // A leftover file under the same name is removed so the recording starts from an empty
            // file.
            if (File.Exists(GetRecordFileName()))
            {
                File.Delete(GetRecordFileName());
            }

            // Set our audio source
            _recorder.SetAudioSource(Android.Media.AudioSource.Mic);
            // MediaRecorder requires this order: source, then output format, then encoder, then
            // output file and Prepare; any other order throws IllegalStateException.
            _recorder.SetOutputFormat(Android.Media.OutputFormat.Mpeg4);
            _recorder.SetAudioEncoder(Android.Media.AudioEncoder.Aac);

            // Where are we storing the output?  
            _recorder.SetOutputFile(GetRecordFileName());
            _recorder.Prepare();

            _recorder.Start();
            // StopRecording and StopAnyActivity stop the recorder only while this state is set.
            audioPlayerState = AudioPlayerState.Recording;

            return true;
        }

        public bool Stop()
        {
            Logger.Log(LogLevel.Info, "AudioService - Stopping Audio");
            if (audioPlayerState == AudioPlayerState.Paused || audioPlayerState == AudioPlayerState.Playing)
            {
                Logger.Log(LogLevel.Info, "AudioService - State is Paused or Playing");
                _player.Pause();
                _player.Stop();
                _player.Reset();
                audioPlayerState = AudioPlayerState.Idle;
            }
            else
            {
                Logger.Log(LogLevel.Info, "AudioService - State is NOT Paused or Playing");
            }

            // Runs in any state, so a player left idle by Reset is released here as well.
            if (_player != null)
            {
                Logger.Log(LogLevel.Info, "AudioService - Releasing Player");
                _player.Release();
                _player = null;
            }

            return true;
        }

        /// <summary>
        /// Stops a running recording, then releases the recorder whenever one exists, so the next
        /// StartAudioRecording creates a new one with a new id.
        /// </summary>
        public void StopRecording()
        {
            if (audioPlayerState == AudioPlayerState.Recording)
            {
                // MediaRecorder.Stop throws when no valid audio was captured, for example when it
                // is called right after Start; the failure is only logged.
                try
                {
                    _recorder.Stop();
                    _recorder.Reset();
                }
                catch (System.Exception ex)
                {
                    Logger.Log(LogLevel.Info, "Unable to stop media recorder: " + ex.Message);
                }

                // The state returns to idle even when stopping failed.
                audioPlayerState = AudioPlayerState.Idle;
            }

            if (_recorder != null)
            {
                _recorder.Release();
                _recorder = null;
            }
        }
        /// <summary>
        /// After StopRecording the state is idle, so at most one of the two branches runs.
        /// </summary>
        void StopAnyActivity()
        {
            if (audioPlayerState == AudioPlayerState.Recording)
            {
                StopRecording();
            }
            if (audioPlayerState == AudioPlayerState.Paused || audioPlayerState == AudioPlayerState.Playing)
            {
                Stop();
            }
        }


        /// <summary>
        /// Static, so StopRing stops the ringtone most recently started by any instance.
        /// </summary>
        static Android.Media.Ringtone Ringtone;

        /// <summary>
        /// Tries the default ringtone, then the notification sound, then the alarm sound, and plays
        /// the first one that exists; if none exists, nothing plays.
        /// </summary>
        public void PlayRing()
        {
            Android.Net.Uri NotificationUri = Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Ringtone);
            if (NotificationUri == null)
            {
                NotificationUri = Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Notification);

                if (NotificationUri == null)
                {
                    NotificationUri = Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Alarm);
                }
            }

            if (NotificationUri != null)
            {
                Ringtone = Android.Media.RingtoneManager.GetRingtone(global::Android.App.Application.Context, NotificationUri);
                Ringtone.Play();
            }
        }

        public void StopRing()
        {
            if (Ringtone != null)
            {
                Ringtone.Stop();
            }
        }

        /// <summary>
        /// Goes through the shared player, so it ends any current playback or recording, and
        /// StopNotificationRing ends it with Stop.
        /// </summary>
        public void PlayNotificationRing()
        {
            PlayFromAssets("notification2.mp3");
        }

        public void StopNotificationRing()
        {
            Stop();
        }

        /// <summary>
        /// Reads the duration metadata of the current recording, given in milliseconds, and returns
        /// whole seconds: "4520" becomes 4, and a value that fails to parse gives 0.
        /// </summary>
        public int getRecordingDuration()
        {
            Java.IO.File file = new Java.IO.File(GetRecordFileName());
            Android.Media.MediaMetadataRetriever mmr = new Android.Media.MediaMetadataRetriever();
            mmr.SetDataSource(file.AbsolutePath);
            string durationStr = mmr.ExtractMetadata(Android.Media.MetadataKey.Duration);
            int _duration = 0;
            int.TryParse(durationStr, out _duration);

            return _duration / 1000;
        }
    }
}
