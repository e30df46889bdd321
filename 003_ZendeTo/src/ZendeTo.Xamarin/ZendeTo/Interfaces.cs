/*
 * Declares contracts for device services: app and device details, audio playback and recording,
 * system call reporting, contacts, file storage, keyboard events, location tracking, local
 * notifications and a SIP phone. Only members are declared here; the behaviour comes from whatever
 * type implements each interface. Location tracking and the SIP phone share one permission
 * pattern: a request with no result, a request with a bool callback, and a synchronous check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms.Maps;
using Xamarin.FormsBook.Platform;

namespace ZendeTo
{
    public interface IAppVersion
    {
        string Version { get; }
        string Build { get; }
        DeviceType GetDeviceType { get; }
        double DeviceWidth { get; }
        double DeviceHeight { get; }
        double PopupKeyboardSize { get; }
        string DeviceModel { get; }
        string OSVersion { get; }
        string DeviceLocaleCountry { get; }
        void GotoAppStore(AppTypes appType, string url);
    }

    public interface IAudioService
    {
        /// <summary>
        /// remote defaults to true, so Play(url) alone treats the string as remote. Local files go
        /// through remote set to false or through PlayFromAssets.
        /// </summary>
        bool Play(string url, bool remote = true);
        bool PlayFromAssets(string fileName);
        bool Pause();
        bool Stop();
        bool Seek(int pos);
        /// <summary>
        /// Takes one IAudioServiceDelegate, whose members are the playback callbacks for finished,
        /// failed and ready.
        /// </summary>
        void SetDelegate(IAudioServiceDelegate dlg);
        int getCurrentTime();
        bool Reset();
        int getDuration();
        int getRecordingDuration();
        string GetRecordFileName();
        bool StartAudioRecording();
        void StopRecording();
        bool SetLoudSpeaker();
        bool SetNormalSpeaker();
        void PlayRing();
        void StopRing();
        void PlayNotificationRing();
        void StopNotificationRing();
    }

    public interface IAudioServiceDelegate
    {
        void PlayingFinished();
        void PlayingFailed();
        void ReadyToPlay();
    }

    public interface ICallKit
    {
        /// <summary>
        /// Every member takes the BaseActiveCall it acts on, and ReportIncomingCall also takes a
        /// title string.
        /// </summary>
        void StartCall(BaseActiveCall call);
        void EndCall(BaseActiveCall call);
        void PlaceCallOnHold(BaseActiveCall call);
        void RemoveCallFromOnHold(BaseActiveCall call);
        void ReportIncomingCall(string title, BaseActiveCall call);
    }

    public interface IContacts
    {
        VFContact SelectedContact { get; }
        /// <summary>
        /// ChooseContact completes asynchronously with a string, while SelectedContact is a
        /// separate read-only VFContact.
        /// </summary>
        Task<string> ChooseContact();
        Task<ObservableCollection<VFContact>> GetAllContacts();
        bool SaveContact(VFContact contact);
        List<ContactPhoneEntryType> GetValidContactPhoneEntryTypes();
    }

    public interface IContactsDelegate
    {
        void PickerCanceled();
        void ContactSelected();
    }

    public interface IFileSaveAndLoad
    {
        /// <summary>
        /// SaveFile reports success as a bool, LoadFile returns raw bytes, and FileExists lets
        /// callers check for a file before loading it.
        /// </summary>
        bool SaveFile(string filename, byte[] data);
        List<string> GetDirectoryFiles(string directory);
        byte[] LoadFile(string filename);
        bool FileExists(string filename);
    }

    public interface IKeyboardNotifications
    {
        /// <summary>
        /// KeyboardShowing uses a plain EventHandler, so handlers receive no keyboard size.
        /// IAppVersion.PopupKeyboardSize is a separate read-only value.
        /// </summary>
        event EventHandler KeyboardShowing;
        void StartListening();
        void StopListening();
    }

    public interface ILocationTracker
    {
        /// <summary>
        /// Updates arrive as GeographicLocation event arguments. StartTracking and PauseTracking
        /// form one pair, and AppGoingToSleep and AppWakingUp form another.
        /// </summary>
        event EventHandler<GeographicLocation> LocationChanged;
        void StartTracking();
        void PauseTracking();
        void RequestPermissions();
        void RequestPermission(Action<bool> resp);
        bool PermissionGranted();
        bool TrackLocationInBackground { get; set; }
        int GetInterval { get; set; }
        void AppGoingToSleep();
        void AppWakingUp();
        void SetPostingUrl(string url);
    }

    public interface INotification
    {
        void DisplayLocalNotification(Notification note);
        void ResetNotificationFramework();
    }

    public interface IReferenceObject
    {
        /// <summary>
        /// ReferenceId is a long, but ReferenceType is an int rather than the ReferenceType enum.
        /// </summary>
        long ReferenceId { get; }
        int ReferenceType { get; }
    }

    public interface ISIPPhone
    {
        /// <summary>
        /// username, password, domain and sipPort have setters only, so these values can be written
        /// but not read back through the interface.
        /// </summary>
        string username { set; }
        string password { set; }
        string domain { set; }
        int sipPort { set; }
        Position CallerPosition { get; set; }
        string Uuid { get; set; }
        long OrderId { get; set; }
        int CallPurpose { get; }
        void register();
        void unregister();
        bool microphoneEnabled(bool request);
        bool softphoneShouldbeEnabled();
        string getRegistrationStatus();
        /// <summary>
        /// call, hangup, answer and rejectCall act without naming a call. StartCall, HangupCall and
        /// the other BaseActiveCall members each target one call and return a bool.
        /// </summary>
        bool call(string phone, List<NameValueItem> headers);
        void hangup();
        void mute(bool mt);
        void speaker(bool spkr);
        void answer();
        void rejectCall();
        void RequestPermissions();
        void RequestPermission(Action<bool> Response);
        bool PermissionGranted();
        void ReportBackgroundIncomingCall(string title);
        void StartAudio();
        void StopAudio();
        bool StartCall(BaseActiveCall call, List<NameValueItem> headers);
        bool HangupCall(BaseActiveCall call);
        bool AnswerCall(BaseActiveCall call);
        bool RejectCall(BaseActiveCall call);
        bool HoldCall(BaseActiveCall Call, bool hold);
        bool MuteCall(BaseActiveCall Call, bool mute);
        /// <summary>
        /// Chooses TCP (1) or UDP (2); SIPTransportType has no member for 0.
        /// </summary>
        void SetTransport(SIPTransportType type);
    }

    public interface ISIPPhoneDelegate
    {
        void callFailed();
        void CallEnded();
        void CallRinging();
        void CallAnswered();
        void IncomingCall();
        void OnPermissionsResponse(bool granted);
    }
}
