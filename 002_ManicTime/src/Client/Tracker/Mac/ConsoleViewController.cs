/*
 * Shows the buffered console output in a read-only window and ends the application when that
 * window closes. The container creates it with the application controller. AppDelegate sets
 * ConsoleWriterOutput before the window loads, and AwakeFromNib renders each entry in a color
 * chosen by its type.
 */
using System;
using AppKit;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Foundation;
using ManicTime.Client.ApplicationControlling;

namespace ManicTime.Client.Tracker.Mac
{
	[Register("ConsoleViewController")]
	public class ConsoleViewController : NSWindowController
	{
		private IApplicationController _applicationController;
		
		[Outlet]
		NSScrollView tbOutput { get; set; }
		
		[Outlet]
		NSTextView tvOutput { get; set; }

		/// <summary>
		/// Closing the console ends the whole application through ExitAsync, not just this window.
		/// </summary>
		[Action("OnClose:")]
		void OnClose (NSObject sender)
		{
			this.Window.OrderOut (this);
			this.Window.Dispose ();
			this.Dispose ();

			_applicationController.ExitAsync();
		}

		void ReleaseDesignerOutlets()
		{
			if (tbOutput != null)
			{
				tbOutput.Dispose();
				tbOutput = null;
			}

			if (tvOutput != null)
			{
				tvOutput.Dispose();
				tvOutput = null;
			}
		}

		public MemoryConsoleWriterOutput ConsoleWriterOutput { get; set; }

		public ConsoleViewController (IntPtr handle) : base(handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public ConsoleViewController (NSCoder coder) : base(coder)
		{
			Initialize ();
		}


		public ConsoleViewController(IApplicationController applicationController)
			: base("ConsoleView")
		{
		    _applicationController = applicationController;
			Initialize();
		}

		void Initialize ()
		{
			
		}

		new public ConsoleView Window {
			get { return (ConsoleView)base.Window; }
		}

		/// <summary>
		/// ConsoleWriterOutput must be set before the nib loads, because the entries are read here.
		/// The text view becomes read-only only after they are appended.
		/// </summary>
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			tvOutput.RichText = true;
			
			foreach (var entry in ConsoleWriterOutput.Entries)
			{
				tvOutput.TextStorage.Append(EntryToConsoleString(entry));
			}
			
			tvOutput.Editable = false;
		}

		NSMutableAttributedString EntryToConsoleString(MemoryConsoleWriterEntry entry)
		{
			// Only Default line endings add a newline, so other entries run on into the next one
			// on the same line. Warnings are orange, successes green and errors red; anything else
			// uses the control text color.
			var text = entry.Entry + (entry.LineEnding == ConsoleLineEnding.Default ? Environment.NewLine : "");

			NSColor color;

			switch (entry.EntryType)
			{
				case ConsoleWriterEntryType.Warning:
					color = NSColor.Orange;
					break;

				case ConsoleWriterEntryType.Success:
					color = NSColor.Green;
					break;

				case ConsoleWriterEntryType.Error:
					color = NSColor.Red;
					break;

				default:
					color = NSColor.ControlText;
					break;
			}

			var s = new NSMutableAttributedString(text);
			s.AddAttribute(NSStringAttributeKey.ForegroundColor, color, new NSRange(0, text.Length));

			return s;
		}
	}
}
