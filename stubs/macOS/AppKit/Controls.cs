// Stand-in for AppKit's controls, menus, tables and collection views of the macOS bindings. Controls hold
// their values; a click (from the window server or PerformClick) raises Activated and sends the action to
// its target, or else up the responder chain (nib owner, view controllers, window, window controller,
// application delegate).
using System.Reflection;
using System.Runtime.ExceptionServices;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSCell : NSObject
    {
        public bool Enabled { get; set; } = true;

        public string StringValue { get; set; } = "";

        public bool Wraps { get; set; }

        internal NSCellStateValue State { get; set; }

        internal NSMatrix Matrix { get; set; }
    }

    public class NSTextFieldCell : NSCell
    {
    }

    public class NSTableHeaderCell : NSTextFieldCell
    {
    }

    public class NSControl : NSView
    {
        public NSControl()
        {
        }

        internal NSControl(CGRect frameRect) : base(frameRect)
        {
        }

        public event EventHandler Activated;

        public bool Enabled { get; set; } = true;

        public string StringValue { get; set; } = "";

        public Selector Action { get; set; }

        internal NSObject Target { get; set; }

        public NSTextAlignment Alignment { get; set; }

        public bool Highlighted { get; set; }

        internal void SendAction()
        {
            Activated?.Invoke(this, EventArgs.Empty);
            Actions.Send(Action, Target, this);
        }
    }

    public class NSButton : NSControl
    {
        public NSButton()
        {
        }

        public NSButton(CGRect frameRect) : base(frameRect)
        {
        }

        internal NSButtonType Type { get; set; }

        private string _title = "";

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                TitleStyle = null;
            }
        }

        internal string TitleStyle { get; private set; }

        public NSAttributedString AttributedTitle
        {
            get => new NSMutableAttributedString(Title) { Style = TitleStyle };
            set
            {
                Title = value?.Value ?? "";
                TitleStyle = value?.Style;
            }
        }

        public NSCellStateValue State { get; set; }

        public bool Bordered { get; set; } = true;

        public NSBezelStyle BezelStyle { get; set; }

        public void SetButtonType(NSButtonType aType) => Type = aType;

        public void PerformClick(NSObject sender)
        {
            if (Enabled)
                Click();
        }

        /// <summary>A check box toggles; a radio button turns off the radio buttons beside it with the same action.</summary>
        internal virtual void Click()
        {
            if (Type == NSButtonType.Switch)
                State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
            if (Type == NSButtonType.Radio)
            {
                foreach (var radio in Superview?.Subviews.OfType<NSButton>() ?? Enumerable.Empty<NSButton>())
                {
                    if (radio.Type == NSButtonType.Radio && radio.Action?.Name == Action?.Name)
                        radio.State = NSCellStateValue.Off;
                }

                State = NSCellStateValue.On;
            }

            SendAction();
        }
    }

    public class NSStatusBarButton : NSButton
    {
        internal NSStatusBarButton()
        {
        }
    }

    public class NSTextField : NSControl
    {
        private NSTextFieldCell _cell;

        public NSColor TextColor { get; set; }

        public NSColor BackgroundColor { get; set; }

        public bool Bordered { get; set; } = true;

        public bool DrawsBackground { get; set; }

        public bool Editable { get; set; } = true;

        public bool Selectable { get; set; } = true;

        public NSTextFieldCell Cell => _cell ??= new NSTextFieldCell();
    }

    public class NSSecureTextField : NSTextField
    {
    }

    public class NSComboBox : NSTextField
    {
        internal List<NSObject> ObjectValues { get; } = new();

        public NSObject[] Values => ObjectValues.ToArray();

        public nint SelectedIndex { get; private set; } = -1;

        public NSComboBoxDataSource DataSource { get; set; }

        public void Select(NSObject value) => SelectIndex(ObjectValues.IndexOf(value));

        /// <summary>The item texts: the data source's when it has one, else the nib's values.</summary>
        internal List<string> Items => DataSource == null
            ? ObjectValues.Select(v => v.ToString()).ToList()
            : Enumerable.Range(0, (int)DataSource.ItemCount(this)).Select(i => DataSource.ObjectValueForItem(this, i)?.ToString()).ToList();

        internal void SelectIndex(int index)
        {
            SelectedIndex = index;
            if (index >= 0)
                StringValue = Items[index];
        }
    }

    public class NSComboBoxDataSource : NSObject
    {
        public virtual nint ItemCount(NSComboBox comboBox) => 0;

        public virtual NSObject ObjectValueForItem(NSComboBox comboBox, nint index) => null;

        public virtual nint IndexOfItem(NSComboBox comboBox, string value) => -1;

        public virtual string CompletedString(NSComboBox comboBox, string uncompletedString) => null;
    }

    public class NSPopUpButton : NSButton
    {
        private NSMenuItem _selectedItem;

        internal NSMenu Menu { get; } = new();

        /// <summary>A pull-down menu: its title is always its first item's.</summary>
        internal bool PullsDown { get; set; }

        public NSMenuItem SelectedItem
        {
            get => _selectedItem ?? Menu.Items.FirstOrDefault();
            internal set => _selectedItem = value;
        }

        /// <summary>Opens the menu: the window server lists its items, which are then clicked by title.</summary>
        internal override void Click() => WindowServer.PrintMenu(this);
    }

    public class NSMenu : NSObject
    {
        internal List<NSMenuItem> Items { get; } = new();
    }

    public class NSMenuItem : NSObject
    {
        public string Title { get; set; } = "";

        public NSCellStateValue State { get; set; }

        public NSImage Image { get; set; }

        public NSImage OnStateImage { get; internal set; }

        public NSImage OffStateImage { get; internal set; }

        public bool Hidden { get; set; }

        internal bool Enabled { get; set; } = true;

        internal Selector Action { get; set; }

        internal NSObject Target { get; set; }

        internal NSPopUpButton PopUp { get; set; }

        /// <summary>Chosen from a menu: a pop-up button selects it; its action goes out, else the pop-up's.</summary>
        internal void Click()
        {
            if (PopUp != null)
                PopUp.SelectedItem = this;
            if (Action != null)
                Actions.Send(Action, Target, this);
            else
                PopUp?.SendAction();
        }
    }

    public class NSMatrix : NSControl
    {
        private NSCell _selectedCell;

        internal List<NSCell> CellList { get; } = new();

        public NSCell[] Cells => CellList.ToArray();

        public NSCell SelectedCell => _selectedCell ?? CellList.FirstOrDefault(c => c.State == NSCellStateValue.On) ?? CellList.FirstOrDefault();

        public void SelectCell(NSCell aCell)
        {
            _selectedCell = aCell;
            CellList.ForEach(c => c.State = c == aCell ? NSCellStateValue.On : NSCellStateValue.Off);
        }
    }

    public class NSDatePicker : NSControl
    {
        public NSDate DateValue { get; set; } = NSDate.From(DateTimeOffset.Now);
    }

    public class NSText : NSView
    {
        internal NSTextStorage Storage { get; } = new();

        public string Value
        {
            get => Storage.Value;
            set => Storage.Value = value ?? "";
        }

        public bool Editable { get; set; } = true;
    }

    public class NSTextView : NSText
    {
        public bool RichText { get; set; }

        public NSTextStorage TextStorage => Storage;
    }

    public class NSTextStorage : NSMutableAttributedString
    {
        internal NSTextStorage() : base("")
        {
        }
    }

    public class NSTableView : NSControl
    {
        internal List<NSTableColumn> Columns { get; } = new();

        public bool AllowsEmptySelection { get; set; } = true;

        public bool AllowsMultipleSelection { get; set; }

        public NSTableViewDataSource DataSource { get; set; }

        public NSTableViewDelegate Delegate { get; set; }

        public nint SelectedRow { get; private set; } = -1;

        public void AddColumn(NSTableColumn tableColumn) => Columns.Add(tableColumn);

        /// <summary>No view is kept for reuse: the delegate makes a new one.</summary>
        public NSView MakeView(string identifier, NSObject owner) => null;

        /// <summary>A row the table does not have selects nothing; a new selection is told to the delegate.</summary>
        public void SelectRow(nint row, bool byExtendingSelection)
        {
            // byExtendingSelection and AllowsMultipleSelection are ignored, so at most one row is
            // ever selected. In AppKit, extending adds the row to the selection.
            if (row >= 0 && row < RowCount && row != SelectedRow)
            {
                SelectedRow = row;
                Delegate?.SelectionDidChange(new NSNotification());
            }
        }

        internal int RowCount => (int)(DataSource?.GetRowCount(this) ?? 0);

        internal string CellText(int row, NSTableColumn column) => Delegate?.GetViewForItem(this, column, row) switch
        {
            NSTextField field => field.StringValue,
            _ => "",
        };
    }

    public class NSTableColumn : NSObject
    {
        public NSTableColumn(string identifier) => Identifier = identifier;

        public string Identifier { get; }

        public NSTableHeaderCell HeaderCell { get; } = new();

        public nfloat Width { get; set; }
    }

    public class NSTableViewDataSource : NSObject
    {
        public virtual nint GetRowCount(NSTableView tableView) => 0;
    }

    public class NSTableViewDelegate : NSObject
    {
        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;

        public virtual void SelectionDidChange(NSNotification notification)
        {
        }
    }

    /// <summary>The items are made, and their views added, as soon as the data source is set.</summary>
    public class NSCollectionView : NSView
    {
        private NSCollectionViewDataSource _dataSource;

        public NSCollectionViewDataSource DataSource
        {
            get => _dataSource;
            set
            {
                _dataSource = value;
                Subviews.ToList().ForEach(v => v.RemoveFromSuperview());
                // Only section 0 is asked for. AppKit also asks the data source how many sections
                // there are, and makes items as they come into view.
                var count = value?.GetNumberofItems(this, 0) ?? 0;
                for (var i = 0; i < count; i++)
                {
                    if (value.GetItem(this, new NSIndexPath(i))?.View is { } view)
                        AddSubview(view);
                }
            }
        }

        public NSCollectionViewDelegateFlowLayout Delegate { get; set; }

        public NSCollectionViewLayout CollectionViewLayout { get; set; }

        /// <summary>Makes the item from the nib named like the identifier; its File's Owner is the item.</summary>
        public NSCollectionViewItem MakeItem(string identifier, NSIndexPath indexPath)
        {
            // Each call makes a new item from the nib. AppKit reuses items that have left the view
            // and uses the class or nib registered for the identifier.
            var item = (NSCollectionViewItem)NibLoader.Instantiate(NibLoader.OwnerType(identifier) ?? typeof(NSCollectionViewItem));
            item.NibName = identifier;
            _ = item.View;
            return item;
        }
    }

    public abstract class NSCollectionViewDataSource : NSObject
    {
        public abstract NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath);

        public abstract nint GetNumberofItems(NSCollectionView collectionView, nint section);
    }

    public class NSCollectionViewDelegateFlowLayout : NSObject
    {
        public virtual CGSize SizeForItem(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, NSIndexPath indexPath) => default;
    }

    public class NSCollectionViewLayout : NSObject
    {
    }

    public class NSCollectionViewFlowLayout : NSCollectionViewLayout
    {
        public CGSize ItemSize { get; set; }

        public NSEdgeInsets SectionInset { get; set; }

        public nfloat MinimumInteritemSpacing { get; set; }

        public nfloat MinimumLineSpacing { get; set; }
    }

    /// <summary>Sends action messages: to the target, or up the responder chain.</summary>
    internal static class Actions
    {
        internal static void Send(Selector action, NSObject target, NSObject sender)
        {
            if (action == null)
                return;
            foreach (var candidate in target != null ? new[] { target } : Responders(sender))
            {
                var method = Find(candidate.GetType(), action.Name);
                if (method == null)
                    continue;
                try
                {
                    method.Invoke(candidate, method.GetParameters().Length == 1 ? new object[] { sender } : null);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException!).Throw();
                }

                return;
            }
        }

        private static IEnumerable<NSObject> Responders(NSObject sender)
        {
            // The chain here starts at the sender's nib owner and the controllers of its
            // superviews. AppKit starts at the key window's first responder, passes through the
            // views themselves and also asks the window's delegate; neither happens here.
            var chain = new List<NSObject> { sender.NibOwner };
            for (var view = sender as NSView; view != null; view = view.Superview)
                chain.Add(view.Controller);
            var window = (sender as NSView)?.Window;
            chain.Add(window);
            chain.Add(window?.Controller);
            chain.Add(NSApplication.SharedApplication.Delegate);
            return chain.Where(o => o != null).Distinct();
        }

        private static MethodInfo Find(Type type, string selector)
        {
            for (; type != null; type = type.BaseType)
            {
                var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.GetCustomAttribute<ActionAttribute>()?.Selector == selector || m.GetCustomAttribute<ExportAttribute>()?.Selector == selector);
                if (method != null)
                    return method;
            }

            return null;
        }
    }
}
