/*
 * Drives the wizard page for choosing a trial or professional license. ConfigureAsync asks
 * ConfigurationService for the page preferences. If the page is skipped, it keeps any
 * predetermined license. Otherwise it stores the preferences, which ViewWillAppear then uses to
 * fill the status banner, the license-type matrix and the name and key fields. Matrix and button
 * handlers toggle the fields and record the chosen type. They are attached in ViewWillAppear and
 * detached in ViewWillDisappear. ConfirmAsync reads the fields on the main thread and builds a
 * CreateLicense, giving a predetermined license priority. The service validates it, and any error
 * cancels the step with a message box.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.LocalLicenseView;
using ManicTime.Client.Licensing;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ManicTime.Mac.ConfigurationWizard;

namespace ManicTime.Mac.ConfigurationWizard.LocalLicenseView
{
    /// <summary>
    /// Extension shared with the finish page to turn a LicenseError into text for the user; only
    /// NotValid and CantUpdate have text, and any other value throws ArgumentOutOfRangeException.
    /// </summary>
    public static class LocalLicenseViewHelper
    {
        public static string GetLicenseErrorText(this LicenseError licenseError)
        {
            return licenseError switch
            {
                LicenseError.NotValid => "Invalid license key or name.",
                LicenseError.CantUpdate => "Your license for free professional version upgrades has expired. Please renew your license.",
                _ => throw new ArgumentOutOfRangeException(nameof(licenseError), licenseError, null)
            };
        }
    }

    [Register("LocalLicenseViewController")]
    public partial class LocalLicenseViewController :
        NSViewController,
        ILocalLicenseConfigurationView
    {
        private readonly ConfigurationService _configurationService;
        /// <summary>
        /// Used here only to create a trial license when the preferences carry none.
        /// </summary>
        private readonly ILU _lu;

        /// <summary>
        /// Set only when ConfigureAsync skips the page; when non-null, ConfirmAsync uses it instead
        /// of the view fields.
        /// </summary>
        private CreateLicense _predeterminedLicense;
        /// <summary>
        /// Set by ConfigureAsync when the page is shown; ViewWillAppear and both handlers
        /// dereference it, so ConfigureAsync must run before the view appears.
        /// </summary>
        private LocalLicenseViewPreferences _preferences;
        /// <summary>
        /// Recorded by OnLicenseTypeSelected; ConfirmAsync reads this field rather than querying
        /// the matrix.
        /// </summary>
        private LicenseType _selectedLicenseType;

        public LocalLicenseViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public LocalLicenseViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public LocalLicenseViewController(ConfigurationService configurationService, ILU lu)
            : base("LocalLicenseView", NSBundle.MainBundle)
        {
            _configurationService = configurationService;
            _lu = lu;

            Initialize();
        }

        private void Initialize()
        {
        }

        public new LocalLicenseView View => (LocalLicenseView)base.View;

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Starts collapsed, with the name read-only, the key hidden and the Enter button
            // shown; OnEnterNewProfessionalLicense reverses each of these settings.
            labelStatus.Hidden = true;
            tbLicenseName.Editable = false;
            labelLicenseKey.Hidden = tbLicenseKey.Hidden = true;
            btnEnterLicense.Hidden = false;

            // Subscribed on each appearance and removed in ViewWillDisappear, so repeated
            // appearances do not stack handlers.
            mtxLicenseType.Activated += MtxLicenseTypeOnActivated;
            btnEnterLicense.Activated += BtnEnterLicenseOnActivated;

            // Tab cycles between the two text fields.
            tbLicenseName.NextKeyView = tbLicenseKey;
            tbLicenseKey.NextKeyView = tbLicenseName;

            // Without a stored license, a fresh trial license supplies the trial days shown and
            // checked below.
            var license = _preferences.License ?? _lu.Create(CreateLicense.Trial);

            string message = null;
            // Message values not listed here leave message null, so the banner stays hidden.
            switch (_preferences.Message)
            {
                case LocalLicenseViewPreferences.LocalLicenseMessage.LicenseOnServer:
                    message = "License is set on the server or in deployment file and can't be changed here.";
                    break;
                case LocalLicenseViewPreferences.LocalLicenseMessage.NoServerLicense:
                    message = "License on the server is not configured.";
                    break;
                case LocalLicenseViewPreferences.LocalLicenseMessage.InvalidServerLicense:
                    message = "License on the server is invalid.";
                    break;
                case LocalLicenseViewPreferences.LocalLicenseMessage.UpgradeExpired:
                    message = "Your license for professional version upgrades has expired. Please renew your license.";
                    break;
                case LocalLicenseViewPreferences.LocalLicenseMessage.TrialExpiring:
                    message = "Your trial license will soon expire!";
                    break;
            }
            if (!string.IsNullOrEmpty(message))
            {
                labelStatus.DrawsBackground = true;
                labelStatus.BackgroundColor = NSColor.Orange;
                labelStatus.TextColor = NSColor.White;
                labelStatus.Hidden = false;
                labelStatus.StringValue = message;

                // Lowers the box's Y origin by the banner's height; for example, a 20-point banner
                // moves Y from 100 to 80.
                viewBox.Frame = new CGRect(viewBox.Frame.X, viewBox.Frame.Y - labelStatus.Frame.Height, viewBox.Frame.Width, viewBox.Frame.Height);
            }

            // Cell 0 is the trial choice and cell 1 the professional one; an existing professional
            // license pre-fills both fields.
            switch (license.LicenseType)
            {
                case LicenseType.Trial:
                    mtxLicenseType.Cells[0].StringValue = $"Trial (Days left: {license.TrialDaysLeft})"; break;
                case LicenseType.Professional:
                    tbLicenseName.StringValue = license.Name;
                    tbLicenseKey.StringValue = license.LicenseKey;
                    break;
            }

            // All three controls share one assignment, and OnLicenseTypeSelected at the end of
            // this method may override it.
            mtxLicenseType.Cells[1].Enabled =
                tbLicenseKey.Enabled =
                btnEnterLicense.Enabled = _preferences.CanChangeLicense;
            // Trial stays selectable only while days remain; for example, TrialDaysLeft 0 disables
            // it even when the license can change.
            mtxLicenseType.Cells[0].Enabled = _preferences.CanChangeLicense && license.TrialDaysLeft > 0;

            // With no stored license this defaults to Professional, which leaves name null in the
            // switch below.
            var selectedLicenseType = _preferences.License?.LicenseType ?? LicenseType.Professional;

            bool invokeOnEnterNewLicense = false;
            string name = null;
            switch (selectedLicenseType)
            {
                case LicenseType.Trial:
                    // A trial with days left still opens the entry fields, but
                    // OnLicenseTypeSelected(Trial) then disables them.
                    if (license.TrialDaysLeft > 0)
                    {
                        mtxLicenseType.SelectCell(mtxLicenseType.Cells[0]);
                        invokeOnEnterNewLicense = true;
                        break;
                    }

                    // An expired trial falls to default, which forces Professional with the entry
                    // fields opened.
                    goto default;
                case LicenseType.Professional:
                    name = _preferences.License?.Name;
                    mtxLicenseType.SelectCell(mtxLicenseType.Cells[1]);
                    // The fields open only when the stored license is invalid and changeable; a
                    // valid license stays read-only behind the Enter button.
                    invokeOnEnterNewLicense = !_preferences.IsLicenseValid && _preferences.CanChangeLicense;
                    break;
                default:
                    mtxLicenseType.SelectCell(mtxLicenseType.Cells[1]);
                    invokeOnEnterNewLicense = true;
                    selectedLicenseType = LicenseType.Professional;
                    break;
            }

            if (invokeOnEnterNewLicense)
            {
                OnEnterNewProfessionalLicense(name);
            }

            // Runs last so that its enabled states override the earlier per-control assignments.
            OnLicenseTypeSelected(selectedLicenseType);
        }

        private void BtnEnterLicenseOnActivated(object sender, EventArgs e)
        {
            OnEnterNewProfessionalLicense(_preferences.License?.Name);
        }

        /// <summary>
        /// Switches to editing: the name becomes editable and pre-filled (empty when null), the key
        /// is shown and cleared, and the button is hidden. With a known name, focus moves to the
        /// key field.
        /// </summary>
        private void OnEnterNewProfessionalLicense(string name = null)
        {
            tbLicenseName.Editable = true;
            labelLicenseKey.Hidden = tbLicenseKey.Hidden = false;
            btnEnterLicense.Hidden = true;
            tbLicenseName.StringValue = name ?? string.Empty;
            tbLicenseKey.StringValue = string.Empty;
            if (name != null)
            {
                tbLicenseKey.BecomeFirstResponder();
            }
        }

        private void MtxLicenseTypeOnActivated(object sender, EventArgs e)
        {
            var matrix = (NSMatrix)sender;
            // Only cell 0 means trial; any other selection counts as professional.
            var isTrialSelected = matrix.SelectedCell == matrix.Cells[0];

            OnLicenseTypeSelected(isTrialSelected ? LicenseType.Trial : LicenseType.Professional);
        }

        private void OnLicenseTypeSelected(LicenseType selectedLicenseType)
        {
            // Trial disables the name, key and Enter button. Both professional kinds enable them
            // only if the license can change. Any other type leaves the controls as they are but
            // is still recorded.
            switch (selectedLicenseType)
            {
                case LicenseType.Trial:
                    tbLicenseName.Enabled =
                        tbLicenseKey.Enabled =
                        btnEnterLicense.Enabled = false;
                    break;
                case LicenseType.Professional:
                case LicenseType.ProfessionalServerLicense:
                    tbLicenseName.Enabled =
                        tbLicenseKey.Enabled =
                        btnEnterLicense.Enabled = _preferences.CanChangeLicense;
                    break;
            }

            _selectedLicenseType = selectedLicenseType;
        }

        /// <summary>
        /// Detaches the handlers attached in ViewWillAppear before the base call.
        /// </summary>
        public override void ViewWillDisappear()
        {
            mtxLicenseType.Activated -= MtxLicenseTypeOnActivated;
            btnEnterLicense.Activated -= BtnEnterLicenseOnActivated;

            base.ViewWillDisappear();
        }

        public Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // The service call is synchronous, so both results are wrapped in completed tasks.
            var (configurationState, configurationButtons, configurationResponseAction) = _configurationService.ConfigureLocalLicenseView(state);

            if(configurationState.LocalLicenseViewPreferences.Skip)
            {
                // On skip the preferences are not stored; the predetermined license is kept for
                // ConfirmAsync.
                _predeterminedLicense = configurationState.LocalLicenseViewPreferences.PredeterminedLicense;
                return Task.FromResult(ViewConfigurationResult.Skip);
            }

            _preferences = configurationState.LocalLicenseViewPreferences;

            return Task.FromResult(ViewConfigurationResult
                .LoadWithConfiguration(configurationButtons, configurationResponseAction));
        }

        public Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // The fields are read even when a predetermined license will override them.
            var (licenseType, name, licenseKey) = GetLicenseFromView();
            var license = _predeterminedLicense != null ?
                GetCreateLicense(_predeterminedLicense.Type, _predeterminedLicense.Name, _predeterminedLicense.Key) :
                GetCreateLicense(licenseType, name, licenseKey);

            if(license == null)
            {
                throw new TaskCanceledException(null, null, cancellationToken);
            }

            // The service validates the license; on error, the message box is posted to the main
            // thread and the step is cancelled instead of returning new state.
            var (configurationState, licenseError) = _configurationService.ConfirmLocalLicenseView(state, license);
            if(licenseError != null)
            {
                InvokeOnMainThread(() => { WindowHelper.ShowMessageBox("Invalid license", licenseError.Value.GetLicenseErrorText()); });
                throw new TaskCanceledException(null, null, cancellationToken);
            }

            return Task.FromResult(configurationState);
        }

        /// <summary>
        /// The type comes from the recorded field, while name and key are read on the main thread
        /// and trimmed; each is null if its field or value is missing.
        /// </summary>
        private (LicenseType licenseType, string name, string licenseKey) GetLicenseFromView()
        {
            var licenseType = _selectedLicenseType;
            string licenseName = null;
            string licenseKey = null;
            InvokeOnMainThread(() =>
            {
                licenseName = tbLicenseName?.StringValue?.Trim();
                licenseKey = tbLicenseKey?.StringValue?.Trim();
            });

            return (licenseType, licenseName, licenseKey);
        }

        /// <summary>
        /// Trial uses the shared CreateLicense.Trial and ignores name and key, and Professional
        /// wraps both; ProfessionalServerLicense and any other type throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private CreateLicense GetCreateLicense(LicenseType licenseType, string name, string licenseKey)
        {
            return licenseType switch
            {
                LicenseType.Trial => CreateLicense.Trial,
                LicenseType.Professional => new CreateLicense(licenseType, name, licenseKey),
                _ => throw new ArgumentOutOfRangeException(nameof(licenseType), licenseType, null)
            };
        }
    }
}
