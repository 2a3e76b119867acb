/*
 * Runs a configuration wizard page where the user picks which server timelines, and whether
 * screenshots, are published. ConfigureAsync runs first: it fetches preferences from
 * ConfigurationService and skips the page when they ask for it. ViewWillAppear then builds one
 * switch per available timeline, plus a screenshots switch, inside contentViewTimelines.
 * ConfirmAsync reads those switches on the main thread, or the preferred timelines when the page
 * was skipped, and hands the choice back to the service. The Tags switch carries a grey warning
 * that shows only while that switch is on and the preferences ask for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.PublishSettingsView;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;

namespace ManicTime.Mac.ConfigurationWizard.PublishSettingsView
{
    [Register(nameof(PublishSettingsViewController))]
    public class PublishSettingsViewController : NSViewController, IPublishSettingsConfigurationView, IConfigurationView, IConfigurationViewCommandInvoker, IOverrideResponseAction
    {
        //--------  fields  --------

        private readonly ConfigurationService _configurationService;
        /// <summary>
        /// Assigned in ConfigureAsync and read by ViewWillAppear and ConfirmAsync, so
        /// ConfigureAsync must finish before either of them runs.
        /// </summary>
        private PublishSettingsViewPreferences _preferences;
        /// <summary>
        /// Pairs each timeline with its own switch. The list is rebuilt on every appearance, and
        /// GetUiSettings keeps the timelines whose switch is On.
        /// </summary>
        private List<(SettingsServerTimeline Timeline, NSButton Button)> _timelineList;
        private NSButton _publishScreenshotsButton;
        /// <summary>
        /// Set only by SetInvokeCommands; while it is null, the connection button does nothing.
        /// </summary>
        private Action<Action<NSButton>> _invokeCancelCommand;
        /// <summary>
        /// Stays null unless a Tags timeline has been listed, which is why RefreshTagMergeWarning
        /// checks it.
        /// </summary>
        private NSTextField _tagMergeWarning;
        /// <summary>
        /// Copied from the preferences on each appearance, so later changes to the preferences take
        /// effect on the next appearance.
        /// </summary>
        private bool _showTagMergeWarningIfSendingTags;

        //--------  constructors  --------

        public PublishSettingsViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public PublishSettingsViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the "PublishSettingsView" nib. The other two constructors leave
        /// _configurationService null, so ConfigureAsync and ConfirmAsync need this one.
        /// </summary>
        public PublishSettingsViewController(ConfigurationService configurationService) 
            : base("PublishSettingsView", NSBundle.MainBundle)
        {
            _configurationService = configurationService;
            Initialize();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            _showTagMergeWarningIfSendingTags = _preferences.ShowTagMergeWarning;

            _timelineList = new List<(SettingsServerTimeline, NSButton)>();
            // The stack takes the container's bounds and lists the switches top to bottom.
            var stackPanel = new NSStackView(contentViewTimelines.Bounds)
            {
                Orientation = NSUserInterfaceLayoutOrientation.Vertical
            };

            _preferences.AvailableTimelines.Each(timeline =>
            {
                var timelineName = ChangeLogSchemas.GetDisplayName(timeline.SchemaName) ?? timeline.SchemaName;
                // Matching ignores case, so a type listed in PublishTimelineTypes with different
                // casing still starts switched On.
                var publish = _preferences.PublishTimelineTypes.Contains(timeline.SchemaName, StringComparer.OrdinalIgnoreCase);
                var canUpdate = _preferences.CanUpdateTimelines;

                // Only the Tags timeline gets the wrapper that creates _tagMergeWarning; without
                // one, RefreshTagMergeWarning has no warning to show or hide.
                var button = timeline.SchemaName.EqualsIgnoringCase("ManicTime/Tags")
                    ? CreateButton(timelineName, publish, canUpdate, true, control =>
                    {
                        var stack = new NSStackView(contentViewTimelines.Bounds)
                        {
                            Orientation = NSUserInterfaceLayoutOrientation.Horizontal
                        };
                        stack.AddView(control, NSStackViewGravity.Leading);

                        _tagMergeWarning = new NSTextField
                        {
                            StringValue = "Your tags will be merged with tags from the server",
                            Editable = false,
                            Selectable = false,
                            Bordered = false,
                            DrawsBackground = false,
                            TextColor = NSColor.Gray
                        };
                        stack.AddView(_tagMergeWarning, NSStackViewGravity.Leading);
                        return stack;
                    })
                    : CreateButton(timelineName, publish, canUpdate, true);

                // The inner switch is stored, not its wrapper, so state reads and the Tags lookup
                // work on the control itself.
                _timelineList.Add((timeline, button));
            });

            // When ShowPublishScreenshots is false the switch is hidden, but GetUiSettings still
            // reads its state.
            _publishScreenshotsButton = CreateButton("Screenshots", _preferences.PublishScreenshots, _preferences.CanUpdatePublishScreenshots, _preferences.ShowPublishScreenshots);

            // The switches of an earlier appearance go, so only this stack is shown.
            contentViewTimelines.Subviews.Each(subview => subview.RemoveFromSuperview());
            contentViewTimelines.AddSubview(stackPanel);
            // Subscribed on every appearance and unsubscribed in ViewWillDisappear, which keeps
            // one handler attached at a time.
            btnConfigureConnection.Activated += BtnConfigureConnectionOnActivated;
            btnConfigureConnection.Hidden = !_preferences.ShowEditServerCommands;
            // Sets the warning's starting visibility from the switch states just built.
            RefreshTagMergeWarning();

            NSButton CreateButton(string title, bool state, bool enabled, bool visible, Func<NSView, NSView>? funcView = null)
            {
                var button = new NSButton(new CGRect(0, 0, 75, 35))
                {
                    Title = title
                };
                button.SetButtonType(NSButtonType.Switch);
                button.State = state ? NSCellStateValue.On : NSCellStateValue.Off;
                button.Enabled = enabled;
                button.Activated += SwitchViewOnActivated;

                // With a funcView, the wrapper is what gets added to the stack and hidden, while
                // the returned button is still the switch, used for reading its state.
                var view = funcView?.Invoke(button) ?? button;
                view.Hidden = !visible;
                stackPanel.AddView(view, NSStackViewGravity.Top);
                // Pins each row to the stack's leading edge so rows line up on the left.
                view.LeadingAnchor.ConstraintEqualTo(stackPanel.LeadingAnchor).Active = true;

                return button;
            }
        }

        public override void ViewWillDisappear()
        {
            btnConfigureConnection.Activated -= BtnConfigureConnectionOnActivated;
            base.ViewWillDisappear();
        }

        public (SettingsServerTimeline[] Timelines, bool publishScreenshots) GetUiSettings()
        {
            SettingsServerTimeline[]? timelines = null;
            bool publishScreenshots = false;
            // AppKit control state is read on the main thread. InvokeOnMainThread waits for the
            // block to finish, so timelines is assigned before the return below.
            InvokeOnMainThread(() =>
            {
                timelines = _timelineList.Where(t => t.Button.State == NSCellStateValue.On).Select(t => t.Timeline).ToArray();
                publishScreenshots = _publishScreenshotsButton.State == NSCellStateValue.On;
            });
            return (timelines!, publishScreenshots);
        }

        private void SwitchViewOnActivated(object? sender, EventArgs eventArgs)
        {
            RefreshTagMergeWarning();
        }

        private void RefreshTagMergeWarning()
        {
            InvokeOnMainThread(() =>
            {
                // The Tags timeline is matched ignoring case, as when the list is built. Without
                // one there is no switch, so the warning stays hidden, and no warning to hide.
                var isVisible = _showTagMergeWarningIfSendingTags && _timelineList.SingleOrDefault(t => t.Timeline.SchemaName.EqualsIgnoringCase("ManicTime/Tags")).Button?.State == NSCellStateValue.On;

                if (_tagMergeWarning != null)
                    _tagMergeWarning.Hidden = !isVisible;
            });
        }

        private void Initialize()
        {
        }

        public new PublishSettingsView View => (PublishSettingsView)base.View!;

        //--------  interface implementation  --------

        public async Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) means the rest of this method may run off the main thread;
            // only _preferences is touched here.
            var (configurationState, configurationButtons, configurationResponseAction) =
                await _configurationService.ConfigurePublishSettingsViewAsync(state, cancellationToken)
                    .ConfigureAwait(false);

            _preferences = configurationState.PublishSettingsViewPreferences;
            // A skipped page is never shown, so ViewWillAppear does not build switches for it.
            if (_preferences.Skip)
            {
                return ViewConfigurationResult.Skip;
            }

            return ViewConfigurationResult.LoadWithConfiguration(configurationButtons, configurationResponseAction);
        }

        public Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            SettingsServerTimeline[] timelines;
            bool publishScreenshot;

            // When skipped, no switches exist, so the choice comes from the preferences instead.
            // For example, timelines A and B with PublishTimelineTypes holding only B's name, in
            // any casing, yield just B.
            if (!_preferences.Skip)
            {
                (SettingsServerTimeline[] Timelines, bool publishScreenshots) uiSettings = GetUiSettings();
                timelines = uiSettings.Timelines;
                publishScreenshot = uiSettings.publishScreenshots;
            }
            else
            {
                timelines = _preferences.AvailableTimelines
                    .Where(timeline => _preferences.PublishTimelineTypes.Contains(timeline.SchemaName, StringComparer.OrdinalIgnoreCase))
                    .ToArray();
                publishScreenshot = _preferences.PublishScreenshots;
            }

            // The work is synchronous, so the result is wrapped in a completed task.
            return Task.FromResult(_configurationService
                .ConfirmPublishSettingsView(state, timelines, publishScreenshot, false));
        }

        private void BtnConfigureConnectionOnActivated(object? sender, EventArgs e)
        {
            // The wizard passes its cancel button. CustomResponseAction is set before the click,
            // so whoever handles the cancel sees EditServerConfiguration rather than a plain
            // cancel.
            _invokeCancelCommand?.Invoke(btn =>
            {
                CustomResponseAction = ConfigurationResponseAction.EditServerConfiguration;
                btn.PerformClick(this);
            });
        }

        /// <summary>
        /// Only the cancel command is kept; the refresh callback, the cancel-event reference and
        /// the next command are ignored.
        /// </summary>
        public void SetInvokeCommands(Action<bool> setIsRefreshing, ref EventHandler onTaskCancel, Action<Action<NSButton>> invokeNextCommand, Action<Action<NSButton>> invokeCancelCommand)
        {
            _invokeCancelCommand = invokeCancelCommand;
        }

        /// <summary>
        /// Returns false, so the wizard's own Next handling stays in place.
        /// </summary>
        public bool OverridesNextCommand => false;
        public ConfigurationResponseAction? CustomResponseAction { get; private set; }

        //--------  designer outlets and actions  --------

        [Outlet]
        private NSButton btnConfigureConnection { get; set; }

        [Outlet]
        private NSView contentViewTimelines { get; set; }

        /// <summary>
        /// Disposes each outlet that is set and nulls it, so a second call does nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (contentViewTimelines != null)
            {
                contentViewTimelines.Dispose();
                contentViewTimelines = null;
            }
            if (btnConfigureConnection != null)
            {
                btnConfigureConnection.Dispose();
                btnConfigureConnection = null;
            }
        }
    }
}
