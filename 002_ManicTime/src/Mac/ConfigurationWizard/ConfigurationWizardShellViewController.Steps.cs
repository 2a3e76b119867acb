using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using ManicTime.Client.ComponentModel;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.PublishSettingsView;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;

namespace ManicTime.Mac.ConfigurationWizard;
#nullable enable

public partial class ConfigurationWizardShellViewController
{
    /// <summary>Starts the wizard over for the mode and reason it was opened with.</summary>
    private void ResetControllerState()
    {
        _controllerState = new ConfigurationControllerState
        {
            State = _configurationWizardController.Start(_configurationMode, _openReason),
            ButtonConfiguration = ConfigurationButtons.Next
        };
    }

    /// <summary>
    /// Runs one step off the main thread, holding the step lock, with the overlay on. A page's veto (a
    /// cancellation) keeps it on show; when the step ends the wizard, the window closes.
    /// </summary>
    private Task DoMoveNextAsync(ConfigurationRequestAction requestAction) => Task.Run(async () =>
    {
        using var stepLock = await _moveNextLock.TryLockAsync(Timeout.InfiniteTimeSpan).ConfigureAwait(false);
        _configurationSuccess = null;
        _cancellationTokenSource = new CancellationTokenSource();
        bool? success = null;
        InvokeOnMainThread(() => SetRefreshing(true));
        try
        {
            success = await RunStepAsync(requestAction, _cancellationTokenSource.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            ShowError(exception);
        }
        finally
        {
            InvokeOnMainThread(() => SetRefreshing(false));
        }

        if (success.HasValue)
        {
            _shutdown = !_configurationWizardController.IsLicensed;
            _configurationSuccess = success;
            CloseWindow();
        }
    });

    /// <summary>
    /// Confirms the page on show (on a quit, follows its response instead), then configures the next pages,
    /// confirming the skipped ones, until one is shown. The wizard's result when it ends; null when a page is on show.
    /// </summary>
    private async Task<bool?> RunStepAsync(ConfigurationRequestAction requestAction, CancellationToken cancellationToken)
    {
        var controllerState = _controllerState;
        var state = controllerState.State;
        var currentView = CurrentConfigurationViewModel as IConfigurationView;
        ConfigurationPage? page;
        if (requestAction == ConfigurationRequestAction.Quit)
        {
            var response = (currentView as IOverrideResponseAction)?.CustomResponseAction ?? controllerState.ResponseAction;
            if (response == ConfigurationResponseAction.None)
                return false;
            page = _configurationWizardController.GetNextPage(state, controllerState.Page, response);
        }
        else
        {
            if (currentView != null)
                state = await currentView.ConfirmAsync(state, cancellationToken).ConfigureAwait(false);
            page = _configurationWizardController.GetNextPage(state, controllerState.Page);
        }

        for (; page != null; page = _configurationWizardController.GetNextPage(state, page))
        {
            var view = CreateView(page.Value);
            var result = await view.ConfigureAsync(state, cancellationToken).ConfigureAwait(false);
            if (result == ViewConfigurationResult.Skip)
            {
                state = await view.ConfirmAsync(state, cancellationToken).ConfigureAwait(false);
                continue;
            }

            Show(view, new ConfigurationControllerState
            {
                State = state,
                Page = page,
                ButtonConfiguration = result.Buttons!.Value,
                ResponseAction = result.Action!.Value
            });
            return null;
        }

        return true;
    }

    private IConfigurationView CreateView(ConfigurationPage page) => page switch
    {
        ConfigurationPage.ConfigurationSource => CreateConfigurationSourceConfigurationView(),
        ConfigurationPage.LocalLicense => CreateLocalLicenseConfigurationView(),
        ConfigurationPage.CloudCredentials => CreateCloudCredentialsConfigurationView(),
        ConfigurationPage.ServerCredentials => CreateServerCredentialsView(),
        ConfigurationPage.DeviceSelection => CreateDeviceSelectionConfigurationView(),
        ConfigurationPage.PublishSettings => CreatePublishSettingsView(),
        _ => CreateFinishConfiguration()
    };

    /// <summary>
    /// Shows the page with its buttons; Next stays disabled for a page that clicks it itself. The commands handed
    /// to the page before are revoked, and a page that drives the buttons gets the shell's.
    /// </summary>
    private void Show(IConfigurationView view, ConfigurationControllerState controllerState)
    {
        _revokeViewCommandsCancellationTokenSource?.Cancel();
        _revokeViewCommandsCancellationTokenSource = new CancellationTokenSource();
        var revoked = _revokeViewCommandsCancellationTokenSource.Token;
        _onCancelTaskHandler = null;
        _controllerState = controllerState;
        InvokeOnMainThread(() =>
        {
            CurrentConfigurationViewModel = (NSViewController)view;
            ButtonConfiguration = controllerState.ButtonConfiguration;
            btnPositive!.Enabled = view is not IConfigurationViewCommandInvoker { OverridesNextCommand: true };
            if (view is IConfigurationViewCommandInvoker invoker)
            {
                invoker.SetInvokeCommands(refreshing => InvokeOnMainThread(() => SetRefreshing(refreshing)), ref _onCancelTaskHandler!,
                    command => InvokeOnMainThread(() => { if (!revoked.IsCancellationRequested) command(btnPositive!); }),
                    command => InvokeOnMainThread(() => { if (!revoked.IsCancellationRequested) command(btnNegative!); }));
            }
        });
    }
}
