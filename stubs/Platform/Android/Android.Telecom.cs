// Stands in for Android.Telecom: TelecomManager (keeps the registered phone accounts and prints), PhoneAccount,
// PhoneAccountHandle, and Connection (imported by the app with `using static`).
using System.Collections.Generic;
using Android.Content;
using Platform;

namespace Android.Telecom
{
    public class PhoneAccountHandle : Java.Lang.Object
    {
        public PhoneAccountHandle(ComponentName componentName, string id) { ComponentName = componentName; Id = id; }
        public ComponentName ComponentName { get; }
        internal string Id { get; }
    }

    public class PhoneAccount : Java.Lang.Object
    {
        public const int CapabilityCallProvider = 2;
        public const int CapabilitySelfManaged = 0x800;

        internal PhoneAccountHandle AccountHandle { get; private set; }
        internal string Label { get; private set; }
        internal Android.Net.Uri Address { get; private set; }
        internal int Capabilities { get; private set; }
        internal string ShortDescription { get; private set; }
        internal List<string> SupportedUriSchemes { get; } = new List<string>();

        public class Builder : Java.Lang.Object
        {
            readonly PhoneAccount account = new PhoneAccount();
            public Builder(PhoneAccountHandle handle, string label) { account.AccountHandle = handle; account.Label = label; }
            public Builder AddSupportedUriScheme(string scheme) { account.SupportedUriSchemes.Add(scheme); return this; }
            public Builder SetAddress(Android.Net.Uri address) { account.Address = address; return this; }
            public Builder SetCapabilities(int capabilities) { account.Capabilities = capabilities; return this; }
            public Builder SetShortDescription(string description) { account.ShortDescription = description; return this; }
            public PhoneAccount Build() => account;
        }
    }

    public class TelecomManager : Java.Lang.Object
    {
        readonly List<PhoneAccount> accounts = new List<PhoneAccount>();

        public void RegisterPhoneAccount(PhoneAccount account)
        {
            lock (accounts)
            {
                // Replaces an account whose handle has the same id even when it comes from another
                // component; Android tells handles apart by component and id.
                accounts.RemoveAll(a => a.AccountHandle?.Id == account.AccountHandle?.Id);
                accounts.Add(account);
            }
            Phone.Print("phone account registered: " + account.Label);
        }

        public IList<PhoneAccountHandle> CallCapablePhoneAccounts
        {
            get
            {
                // Self-managed accounts with the call-provider bit are returned here too; Android
                // leaves self-managed accounts out of this list.
                lock (accounts)
                    return accounts.FindAll(a => (a.Capabilities & PhoneAccount.CapabilityCallProvider) != 0).ConvertAll(a => a.AccountHandle);
            }
        }
    }

    public abstract class Connection : Java.Lang.Object { }
}
