// Stand-in for the macOS window server: a text one. It prints what the user would see (each window, popover,
// alert, sheet and save panel as it opens and closes, and all of them on `show`) and takes the user's input
// as lines on standard input, run on the main thread. It keeps the state that the native stand-in answers
// from: the frontmost application, the time of the last input and the application preventing idle sleep.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using WebKit;

namespace AppKit
{
    internal static class WindowServer
    {
        private const string Help = "commands: show | status | click <outlet|title|selector:|#n> | set <outlet> <text> | " +
                                    "select <outlet> <title|index> | close | save <path> | cancel | " +
                                    "activate <pid> <process> [title] [document] | idle <seconds> | prevent-idle <pid> <process> | prevent-idle off | quit";

        /// <summary>On screen, back to front.</summary>
        private static readonly List<NSWindow> _windows = new();

        internal static List<NSStatusItem> StatusItems { get; } = new();

        internal static void Print(string text)
        {
            Console.Out.WriteLine(text);
            Console.Out.Flush();
        }

        internal static void Reset()
        {
            _windows.Clear();
            StatusItems.Clear();
            NSEvent.RemoveAllMonitors();
            Input(0);
            ActivateSelf();
        }

        internal static void ActivateSelf() => Activate(NSRunningApplication.Current.ProcessIdentifier, NSRunningApplication.Current.LocalizedName, null, null);

        internal static void Show(NSWindow window)
        {
            _windows.Remove(window);
            _windows.Add(window);
            if (window.IsOnScreen)
                return;
            window.IsOnScreen = true;
            window.ContentView.Appear();
            if (window.IsOnScreen)
                PrintWindow(window);
        }

        internal static void Hide(NSWindow window)
        {
            if (!window.IsOnScreen)
                return;
            window.ContentView.Disappear();
            window.IsOnScreen = false;
            _windows.Remove(window);
            Print($"== closed {window.Kind} \"{window.Title}\"");
        }

        internal static void PrintMenu(NSPopUpButton popUp)
        {
            Print($"  menu of {Name(popUp)}:");
            popUp.Menu.Items.ForEach(item => Print(Line(item, item.Hidden)));
        }

        internal static void Execute(string line)
        {
            var args = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
            if (args.Count == 0)
                return;
            var rest = string.Join(" ", args.Skip(2));
            if (args[0] is not ("show" or "idle"))
                Input(0);
            switch (args[0])
            {
                case "show":
                    if (_windows.Count == 0)
                        Print("(nothing open)");
                    _windows.ToList().ForEach(PrintWindow);
                    break;
                case "status":
                    ClickStatusItem();
                    break;
                case "click" when args.Count > 1:
                    Click(string.Join(" ", args.Skip(1)));
                    break;
                case "set" when args.Count > 1:
                    Set(args[1], rest);
                    break;
                case "select" when args.Count > 2:
                    Select(args[1], rest);
                    break;
                case "close":
                    if (_windows.LastOrDefault(w => w.Kind == "window") is { } front)
                        front.PerformClose(null);
                    else
                        Print("? no window");
                    break;
                case "save" when args.Count > 1:
                    Answer(string.Join(" ", args.Skip(1)));
                    break;
                case "cancel":
                    Answer(null);
                    break;
                case "activate" when args.Count > 2 && int.TryParse(args[1], out var pid):
                    Activate(pid, args[2], args.ElementAtOrDefault(3), args.ElementAtOrDefault(4));
                    // The user clicked in another application.
                    NSEvent.DispatchGlobal();
                    break;
                case "idle" when args.Count > 1 && double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
                    Input(seconds);
                    break;
                case "prevent-idle" when args.Count > 2 && int.TryParse(args[1], out var holder):
                    Native.IdlePreventing(holder, args[2]);
                    break;
                case "prevent-idle" when args.ElementAtOrDefault(1) == "off":
                    Native.IdlePreventing(-1, null);
                    break;
                case "quit":
                    NSApplication.SharedApplication.Terminate(null);
                    break;
                default:
                    Print(Help);
                    break;
            }
        }

        private static void Input(double secondsAgo) => Native.LastInput(DateTimeOffset.UtcNow.AddSeconds(-secondsAgo));

        private static void Activate(int pid, string name, string title, string document)
        {
            NSWorkspace.SharedWorkspace.FrontmostApplication = new NSRunningApplication(pid, name);
            Native.Frontmost(pid, title, document);
        }

        private static void ClickStatusItem()
        {
            var button = StatusItems.FirstOrDefault()?.Button;
            if (button == null)
                Print("? no status item");
            else if (NSEvent.DispatchLocal(new NSEvent(button.Window)) != null)
                button.Click();
        }

        private static void Click(string name)
        {
            if (Find(name) is not { } element)
                return;
            switch (element)
            {
                case NSMenuItem item:
                    item.Click();
                    break;
                case NSCell cell:
                    cell.Matrix.SelectCell(cell);
                    cell.Matrix.SendAction();
                    break;
                case NSControl control when control is NSButton || control is not (NSTextField or NSTableView or NSDatePicker or NSMatrix):
                    if (NSEvent.DispatchLocal(new NSEvent(control.Window)) == null || Covered(control))
                        return;
                    if (control is NSButton button)
                        button.Click();
                    else
                        control.SendAction();
                    break;
                default:
                    Print($"? \"{name}\" cannot be clicked (set or select it)");
                    break;
            }
        }

        private static void Set(string name, string text)
        {
            var element = Find(name);
            if (element is NSScrollView { DocumentView: NSText document })
                element = document;
            switch (element)
            {
                case null:
                    break;
                case NSText { Editable: false } or NSTextField { Editable: false }:
                    Print($"? \"{name}\" is read-only");
                    break;
                case NSText textView:
                    textView.Value = text;
                    break;
                case NSDatePicker picker when DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date):
                    picker.DateValue = NSDate.From(new DateTimeOffset(date));
                    break;
                case NSComboBox comboBox:
                    comboBox.StringValue = text;
                    comboBox.SelectIndex(comboBox.Items.IndexOf(text));
                    break;
                case NSTextField field:
                    field.StringValue = text;
                    break;
                default:
                    Print($"? \"{name}\" takes no text (dates: yyyy-MM-dd)");
                    break;
            }
        }

        private static void Select(string name, string value)
        {
            int Index(IEnumerable<string> titles)
            {
                var list = titles.ToList();
                var index = list.FindIndex(t => string.Equals(t, value, StringComparison.OrdinalIgnoreCase));
                return index >= 0 ? index : int.TryParse(value, out var n) && n >= 0 && n < list.Count ? n : -1;
            }

            var element = Find(name);
            var (control, index) = element switch
            {
                NSPopUpButton popUp => (popUp, Index(popUp.Menu.Items.Select(i => i.Title))),
                NSComboBox comboBox => (comboBox, Index(comboBox.Items)),
                NSMatrix matrix => (matrix, Index(matrix.CellList.Select(c => c.StringValue))),
                NSTableView table => (table, Index(Enumerable.Range(0, table.RowCount).Select(r => table.CellText(r, table.Columns.FirstOrDefault())))),
                _ => ((NSControl)null, -1),
            };
            if (element == null)
                return;
            if (control == null || index < 0)
            {
                Print($"? \"{name}\" has no item \"{value}\"");
                return;
            }

            switch (control)
            {
                case NSPopUpButton popUp when popUp.Menu.Items[index] is { Enabled: true, Hidden: false } item:
                    item.Click();
                    return;
                case NSPopUpButton:
                    Print($"? \"{value}\" is disabled or hidden");
                    return;
                case NSComboBox comboBox:
                    comboBox.SelectIndex(index);
                    break;
                case NSMatrix matrix when matrix.CellList[index].Enabled:
                    matrix.SelectCell(matrix.CellList[index]);
                    break;
                case NSMatrix:
                    Print($"? \"{value}\" is disabled");
                    return;
                case NSTableView table:
                    table.SelectRow(index, false);
                    break;
            }

            control.SendAction();
        }

        private static void Answer(string path)
        {
            if (_windows.OfType<NSSavePanel>().LastOrDefault() is not { } panel)
            {
                Print("? no save panel");
                return;
            }

            if (path != null)
            {
                if (path.StartsWith("~/"))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), path[2..]);
                path = Path.GetFullPath(path);
                if (Directory.Exists(path))
                    path = Path.Combine(path, panel.NameFieldStringValue);
            }

            panel.Answer(path);
        }

        /// <summary>
        /// Finds a shown element by outlet name, #n, button/item title or action selector, front window first.
        /// Null (and a message) when there is none, or it is hidden or disabled.
        /// </summary>
        private static NSObject Find(string name)
        {
            foreach (var window in Enumerable.Reverse(_windows).ToList())
            {
                var elements = Elements(window.ContentView, false).ToList();
                var (element, hidden) = elements.FirstOrDefault(e => e.Element.OutletName == name || name.StartsWith('#') && "#" + e.Element.UiId == name);
                if (element == null)
                    (element, hidden) = elements.Where(e => e.Element is NSButton and not NSPopUpButton or NSMenuItem or NSCell &&
                                                            string.Equals(Text(e.Element), name, StringComparison.OrdinalIgnoreCase)).OrderBy(e => e.Hidden).FirstOrDefault();
                if (element == null && name.EndsWith(':'))
                    (element, hidden) = elements.FirstOrDefault(e => !e.Hidden && Selector(e.Element) == name);
                if (element == null)
                    continue;
                if (hidden)
                    Print($"? \"{name}\" is hidden");
                else if (element is NSControl { Enabled: false } or NSMenuItem { Enabled: false } or NSCell { Enabled: false })
                    Print($"? \"{name}\" is disabled");
                else
                    return element;
                return null;
            }

            Print($"? nothing called \"{name}\" on screen");
            return null;
        }

        /// <summary>
        /// A click lands on the topmost view at the control's centre: a view of the application drawn above
        /// it that handles MouseDown gets it first, and keeps it unless it passes it on.
        /// </summary>
        private static bool Covered(NSView view)
        {
            var frame = view.WindowFrame;
            if (frame.Width <= 0 || frame.Height <= 0)
                return false;
            var (x, y) = (frame.X + frame.Width / 2, frame.Y + frame.Height / 2);
            var all = view.Window?.ContentView.Tree().ToList() ?? new List<NSView>();
            var above = all.Skip(all.IndexOf(view) + view.Tree().Count())
                .Where(v => !IsHidden(v) && Contains(v.WindowFrame, x, y) &&
                            v.GetType().GetMethod(nameof(NSView.MouseDown))!.DeclaringType!.Assembly != typeof(NSView).Assembly);
            foreach (var cover in above.Reverse())
            {
                var theEvent = new NSEvent(view.Window);
                cover.MouseDown(theEvent);
                if (!theEvent.PassedOn)
                {
                    Print($"(the click went to {cover.GetType().Name})");
                    return true;
                }
            }

            return false;
        }

        private static bool Contains(CGRect r, nfloat x, nfloat y) => r.Width > 0 && r.Height > 0 && x >= r.X && x < r.X + r.Width && y >= r.Y && y < r.Y + r.Height;

        private static bool IsHidden(NSView view)
        {
            for (; view != null; view = view.Superview)
            {
                if (view.Hidden)
                    return true;
            }

            return false;
        }

        private static IEnumerable<(NSObject Element, bool Hidden)> Elements(NSView view, bool hidden)
        {
            hidden |= view.Hidden;
            yield return (view, hidden);
            var items = (view as NSPopUpButton)?.Menu.Items ?? Enumerable.Empty<NSMenuItem>();
            foreach (var item in items.Concat(view.Menus.SelectMany(m => m.Items)))
                yield return (item, hidden || item.Hidden);
            foreach (var cell in (view as NSMatrix)?.CellList ?? Enumerable.Empty<NSCell>())
                yield return (cell, hidden);
            foreach (var element in view.Subviews.SelectMany(v => Elements(v, hidden)))
                yield return element;
        }

        private static void PrintWindow(NSWindow window)
        {
            var header = $"== {window.Kind} \"{window.Title}\"";
            if (window.GetType().Assembly != typeof(NSWindow).Assembly)
                header += $" [{window.GetType().Name}]";
            Print(header + (window.IsMiniaturized ? " (minimized)" : ""));
            if (window is NSSavePanel panel)
                Print($"  name \"{panel.NameFieldStringValue}\" (answer: save <path> | cancel)");
            foreach (var (element, hidden) in Elements(window.ContentView, false))
            {
                if (Line(element, hidden) is { } line)
                    Print(line);
                if (element is NSTableView table)
                {
                    for (var row = 0; row < table.RowCount; row++)
                        Print($"    [{row}]{(row == table.SelectedRow ? "*" : "")} {string.Join(" | ", table.Columns.Select(c => table.CellText(row, c)))}");
                }
            }
        }

        /// <summary>One control: name, type, "text", state, flags and action; null for plain views.</summary>
        private static string Line(NSObject element, bool hidden)
        {
            if (element is not (NSControl or NSText or NSProgressIndicator or WKWebView or NSMenuItem or NSCell))
                return null;
            var kind = element switch
            {
                NSButton { Type: NSButtonType.Switch } => "check box",
                NSButton { Type: NSButtonType.Radio } => "radio button",
                NSMenuItem => "item",
                NSCell => "cell",
                _ => element.GetType().Name,
            };
            var text = (Text(element) ?? "").TrimEnd('\n').Replace("\n", "\n      ");
            var line = new StringBuilder(element is NSMenuItem or NSCell ? "    - " : "  ").Append($"{Name(element)} {kind} \"{text}\"");
            var state = element switch
            {
                NSButton { Type: NSButtonType.Switch or NSButtonType.Radio } b => b.State,
                NSMenuItem i => i.State,
                NSCell c => c.State,
                _ => NSCellStateValue.Off,
            };
            if (state == NSCellStateValue.On || element is NSButton { Type: NSButtonType.Switch or NSButtonType.Radio } or NSCell)
                line.Append(state == NSCellStateValue.On ? " on" : " off");
            if (element is NSButton { TitleStyle: { } style })
                line.Append($" ({style})");
            if (element is NSComboBox comboBox)
                line.Append($" {{{string.Join("|", comboBox.Items)}}}");
            if (element is NSTextField { Editable: true } or NSText { Editable: true })
                line.Append(" editable");
            if (element is NSProgressIndicator { Animating: true })
                line.Append(" spinning");
            if (hidden)
                line.Append(" hidden");
            if (element is NSControl { Enabled: false } or NSMenuItem { Enabled: false } or NSCell { Enabled: false })
                line.Append(" disabled");
            if (Selector(element) is { } selector)
                line.Append($" -> {selector}");
            return line.ToString();
        }

        private static string Name(NSObject element) => element.OutletName ?? "#" + element.UiId;

        private static string Text(NSObject element) => element switch
        {
            NSPopUpButton popUp => (popUp.PullsDown ? popUp.Menu.Items.FirstOrDefault() : popUp.SelectedItem)?.Title,
            NSButton button => button.Title,
            NSSecureTextField field => new string('*', field.StringValue.Length),
            NSMatrix matrix => matrix.SelectedCell?.StringValue,
            NSDatePicker picker => picker.DateValue?.Value.ToLocalTime().ToString("yyyy-MM-dd"),
            NSControl control => control.StringValue,
            NSText text => text.Value,
            NSMenuItem item => item.Title,
            NSCell cell => cell.StringValue,
            WKWebView webView => webView.Location,
            _ => null,
        };

        private static string Selector(NSObject element) => element switch
        {
            NSControl control => control.Action?.Name,
            NSMenuItem item => item.Action?.Name,
            _ => null,
        };
    }
}
