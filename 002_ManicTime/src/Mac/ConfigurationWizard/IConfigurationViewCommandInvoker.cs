using System;

namespace ManicTime.Client.Tracker.ConfigurationWizard.Configuration
{
    /// <summary>A wizard page that drives the shell's buttons itself.</summary>
    public interface IConfigurationViewCommandInvoker
    {
        /// <summary>True when the page clicks Next itself, so the shell leaves it to the page.</summary>
        bool OverridesNextCommand { get; }

        /// <summary>The shell hands over its progress overlay, its cancel event and its Next and Cancel buttons.</summary>
        void SetInvokeCommands(Action<bool> setIsRefreshing, ref EventHandler onTaskCancel, Action<Action<AppKit.NSButton>> invokeNextCommand, Action<Action<AppKit.NSButton>> invokeCancelCommand);
    }
}
