using System;
using Newtonsoft.Json;

namespace ManicTime.Client.Licensing
{
    public enum LicenseType
    {
        Trial,
        Professional,
        Standard = Professional,
        ProfessionalServerLicense,
        Cloud
    }

    public enum LicenseStatus
    {
        Undefined,
        Ok,
        Unlicensed,
        Editable,
        ProfessionalVersionExpired,
        CloudSubscriptionExpired,
        InvalidCloudCredentials,
        InvalidRemoteServerCredentials,
        NoLocalServer,
        ActAlreadyUsed,
        InvalidAct
    }

    public enum LicenseError
    {
        NotValid,
        CantUpdate
    }

    public static class LicenseStatusHelper
    {
        public static bool IsValid(this LicenseStatus status) => status == LicenseStatus.Ok;
    }

    /// <summary>The licence as the settings hold it ("license").</summary>
    public class License
    {
        public LicenseType LicenseType { get; set; }

        public string Name { get; set; }

        public string LicenseKey { get; set; }

        /// <summary>The cloud licence's web token.</summary>
        public string LicenseData { get; set; }

        /// <summary>Counted from the trial's recorded start (<see cref="Trial"/>), never read from the settings.</summary>
        [JsonIgnore]
        public int TrialDaysLeft { get; set; }

        public DateTime? FreeUpgradeExpirationDate { get; set; }
    }

    /// <summary>The licence the user chose in the wizard.</summary>
    public class CreateLicense
    {
        public static readonly CreateLicense Trial = new CreateLicense(LicenseType.Trial, null, null);

        public CreateLicense(LicenseType type, string name, string key)
        {
            Type = type;
            Name = name;
            Key = key;
        }

        public LicenseType Type { get; }

        public string Name { get; }

        public string Key { get; }
    }
}
