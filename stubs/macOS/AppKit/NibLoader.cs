// Stand-in for the nib loading of AppKit: reads <name>.xib (plain Interface Builder XML) from the main bundle's
// Resources, creates its objects (customClass: the [Register] type, through its coder or handle constructor),
// sets the outlets, wires the actions, then calls AwakeFromNib on each object and on the File's Owner.
using System.Reflection;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using WebKit;

namespace AppKit
{
    internal static class NibLoader
    {
        /// <summary>
        /// Several elements become a base class here: imageView and stackView give a plain NSView,
        /// and segmentedControl, slider, stepper and levelIndicator give a plain NSControl. AppKit
        /// creates NSImageView, NSStackView, NSSegmentedControl and the rest. Elements not listed
        /// are skipped.
        /// </summary>
        private static readonly Dictionary<string, Type> ElementTypes = new()
        {
            ["window"] = typeof(NSWindow), ["view"] = typeof(NSView), ["customView"] = typeof(NSView),
            ["button"] = typeof(NSButton), ["textField"] = typeof(NSTextField), ["secureTextField"] = typeof(NSSecureTextField),
            ["scrollView"] = typeof(NSScrollView), ["textView"] = typeof(NSTextView), ["comboBox"] = typeof(NSComboBox),
            ["popUpButton"] = typeof(NSPopUpButton), ["matrix"] = typeof(NSMatrix), ["datePicker"] = typeof(NSDatePicker),
            ["progressIndicator"] = typeof(NSProgressIndicator), ["tableView"] = typeof(NSTableView),
            ["collectionView"] = typeof(NSCollectionView), ["imageView"] = typeof(NSView), ["box"] = typeof(NSBox),
            ["wkWebView"] = typeof(WKWebView), ["stackView"] = typeof(NSView), ["segmentedControl"] = typeof(NSControl),
            ["slider"] = typeof(NSControl), ["stepper"] = typeof(NSControl), ["levelIndicator"] = typeof(NSControl),
        };

        private static readonly Dictionary<string, XElement> Nibs = new();

        /// <summary>The File's Owner class of a nib (the item class of a collection-view item nib).</summary>
        internal static Type OwnerType(string nibName) =>
            Objects(nibName).Elements("customObject").FirstOrDefault(e => (string)e.Attribute("id") == "-2")?.Attribute("customClass") is { } name
                ? Runtime.FindRegisteredType(name.Value)
                : null;

        internal static void Load(string nibName, NSObject owner)
        {
            var nib = new Nib(owner);
            var objects = Objects(nibName);
            foreach (var element in objects.Elements())
            {
                var name = element.Name.LocalName;
                if ((string)element.Attribute("id") is "-1" or "-2" or "-3")
                    continue;
                if (name == "menu")
                    nib.Menus.Add(nib.Menu(element));
                else if (name == "customObject")
                    nib.Register(element, nib.Create(element, typeof(NSObject)));
                else if (ElementTypes.ContainsKey(name))
                    nib.View(element);
            }

            foreach (var element in objects.Descendants().Where(e => e.Element("connections") != null))
            {
                if (!nib.Elements.TryGetValue(element, out var source) && !nib.Objects.TryGetValue((string)element.Attribute("id") ?? "", out source))
                    continue;
                foreach (var connection in element.Element("connections")!.Elements())
                    nib.Connect(nibName, source, connection);
            }

            // Menus that no pop-up button holds are shown and clicked with the nib's root view.
            var root = (owner as NSWindowController)?.Window?.ContentView ?? (owner as NSViewController)?.View ?? nib.Created.OfType<NSView>().FirstOrDefault();
            root?.Menus.AddRange(nib.Menus);
            foreach (var created in nib.Created)
                created.NibOwner = owner;
            foreach (var created in nib.Created)
                created.AwakeFromNib();
            owner.AwakeFromNib();
        }

        internal static NSObject Instantiate(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            try
            {
                // The coder constructor is used for every object that has one, custom objects
                // included. AppKit creates a nib's custom objects with init and only its archived
                // views and windows through the coder.
                if (type.GetConstructor(flags, new[] { typeof(NSCoder) }) is { } coder)
                    return (NSObject)coder.Invoke(new object[] { new NSCoder() });
                if (type.GetConstructor(flags, new[] { typeof(IntPtr) }) is { } handle)
                    return (NSObject)handle.Invoke(new object[] { IntPtr.Zero });
                return (NSObject)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException!).Throw();
                throw;
            }
        }

        private static XElement Objects(string nibName)
        {
            lock (Nibs)
            {
                if (!Nibs.TryGetValue(nibName, out var objects))
                {
                    var path = NSBundle.MainBundle.PathForResource(nibName, "xib")
                               ?? throw new InvalidOperationException($"Nib \"{nibName}.xib\" not found in {NSBundle.MainBundle.ResourcePath}");
                    Nibs[nibName] = objects = XDocument.Load(path).Root?.Element("objects") ?? new XElement("objects");
                }

                return objects;
            }
        }

        private static bool Yes(string value) => value is "YES" or "yes" or "true" or "1";

        private sealed class Nib
        {
            public Nib(NSObject owner)
            {
                Objects["-2"] = owner;
                Objects["-3"] = NSApplication.SharedApplication;
            }

            public Dictionary<string, NSObject> Objects { get; } = new();

            public List<NSObject> Created { get; } = new();

            public Dictionary<XElement, NSObject> Elements { get; } = new();

            public List<NSMenu> Menus { get; } = new();

            public void Register(XElement element, NSObject obj)
            {
                if ((string)element.Attribute("id") is { } id)
                    Objects[id] = obj;
                Elements[element] = obj;
                Created.Add(obj);
            }

            public NSObject Create(XElement element, Type defaultType)
            {
                var className = (string)element.Attribute("customClass");
                var type = className == null ? defaultType : Runtime.FindRegisteredType(className);
                if (type == null || !defaultType.IsAssignableFrom(type))
                {
                    Console.Error.WriteLine($"[nib] no {defaultType.Name} class registered as \"{className}\"");
                    type = defaultType;
                }

                return Instantiate(type);
            }

            /// <summary>A view or window with its attributes (those on a key="cell" child too) and children.</summary>
            public NSObject View(XElement element)
            {
                var obj = Create(element, ElementTypes[element.Name.LocalName]);
                Register(element, obj);
                var attributes = element.Elements().Where(e => (string)e.Attribute("key") == "cell").SelectMany(e => e.Attributes())
                    .Concat(element.Attributes()).GroupBy(a => a.Name.LocalName).ToDictionary(g => g.Key, g => g.Last().Value);
                string Attribute(string name) => attributes.GetValueOrDefault(name);
                var text = Attribute("stringValue") ?? Attribute("title");
                var on = Attribute("state") == "on" ? NSCellStateValue.On : NSCellStateValue.Off;

                if (obj is NSWindow window)
                {
                    window.Title = Attribute("title") ?? "";
                    if (element.Elements().FirstOrDefault(e => (string)e.Attribute("key") == "contentView" && ElementTypes.ContainsKey(e.Name.LocalName)) is { } content)
                        window.ContentView = (NSView)View(content);
                    return window;
                }

                var view = (NSView)obj;
                view.Hidden = Yes(Attribute("hidden"));
                view.Identifier = Attribute("identifier");
                if (element.Elements("rect").FirstOrDefault(e => (string)e.Attribute("key") == "frame") is { } rect)
                    view.Frame = new CGRect(Number(rect, "x"), Number(rect, "y"), Number(rect, "width"), Number(rect, "height"));
                if (view is NSControl control)
                    control.Enabled = Attribute("enabled") != "NO";
                if (view is NSText textView)
                {
                    textView.Editable = Attribute("editable") != "NO";
                    textView.Value = text ?? "";
                }

                switch (view)
                {
                    case NSPopUpButton popUp:
                        foreach (var item in element.Descendants("menuItem").Select(Item).Where(i => i != null))
                        {
                            item.PopUp = popUp;
                            popUp.Menu.Items.Add(item);
                        }

                        popUp.SelectedItem = popUp.Menu.Items.FirstOrDefault(i => i.State == NSCellStateValue.On);
                        popUp.PullsDown = Yes(Attribute("pullsDown"));
                        break;
                    case NSButton button:
                        button.Title = Attribute("title") ?? "";
                        button.State = on;
                        button.Type = Attribute("type") switch { "check" => NSButtonType.Switch, "radio" => NSButtonType.Radio, _ => button.Type };
                        break;
                    case NSTextField field:
                        field.StringValue = text ?? "";
                        field.Editable = Attribute("editable") != "NO";
                        field.Selectable = Attribute("selectable") != "NO";
                        if (field is NSComboBox comboBox)
                            comboBox.ObjectValues.AddRange(element.Descendants("objectValues").Elements("string").Select(s => new NSString(s.Value)));
                        break;
                    case NSMatrix matrix:
                        foreach (var cellElement in element.Descendants("buttonCell"))
                        {
                            var cell = new NSCell
                            {
                                StringValue = (string)cellElement.Attribute("title") ?? "", Enabled = (string)cellElement.Attribute("enabled") != "NO",
                                State = (string)cellElement.Attribute("state") == "on" ? NSCellStateValue.On : NSCellStateValue.Off, Matrix = matrix,
                            };
                            Register(cellElement, cell);
                            matrix.CellList.Add(cell);
                        }

                        break;
                    case NSTableView table:
                        foreach (var columnElement in element.Descendants("tableColumn"))
                        {
                            var column = new NSTableColumn((string)columnElement.Attribute("identifier")) { Width = (nfloat)Number(columnElement, "width") };
                            column.HeaderCell.StringValue = (string)columnElement.Attribute("title")
                                                            ?? (string)columnElement.Elements().FirstOrDefault(e => (string)e.Attribute("key") == "headerCell")?.Attribute("title") ?? "";
                            Register(columnElement, column);
                            table.AddColumn(column);
                        }

                        break;
                    case NSControl other when text != null:
                        other.StringValue = text;
                        break;
                }

                Children(element, view);
                return view;
            }

            /// <summary>Nested views; subviews and clipView elements only wrap them. A scroll view's first is its document view.</summary>
            private void Children(XElement element, NSView parent)
            {
                foreach (var child in element.Elements())
                {
                    var name = child.Name.LocalName;
                    if (name is "subviews" or "clipView")
                        Children(child, parent);
                    else if (ElementTypes.ContainsKey(name) && name != "window")
                    {
                        var view = (NSView)View(child);
                        if (parent is NSScrollView { DocumentView: null } scrollView)
                            scrollView.DocumentView = view;
                        else
                            parent.AddSubview(view);
                    }
                }
            }

            public NSMenu Menu(XElement element)
            {
                var menu = new NSMenu();
                Register(element, menu);
                // Descendants also takes the items of submenus, so a nested menu is flattened into
                // its parent. AppKit keeps each submenu as its own menu. The pop-up buttons above
                // flatten the same way.
                menu.Items.AddRange(element.Descendants("menuItem").Select(Item).Where(i => i != null));
                return menu;
            }

            private NSMenuItem Item(XElement element)
            {
                if (Yes((string)element.Attribute("isSeparatorItem")))
                    return null;
                var item = new NSMenuItem
                {
                    Title = (string)element.Attribute("title") ?? "",
                    State = (string)element.Attribute("state") == "on" ? NSCellStateValue.On : NSCellStateValue.Off,
                    Hidden = Yes((string)element.Attribute("hidden")),
                    Enabled = (string)element.Attribute("enabled") != "NO",
                    OnStateImage = (string)element.Attribute("onStateImage") is { } onImage ? new NSImage(onImage) : null,
                    OffStateImage = (string)element.Attribute("offStateImage") is { } offImage ? new NSImage(offImage) : null,
                };
                Register(element, item);
                return item;
            }

            /// <summary>An outlet sets the property (window/view of a controller); an action sets selector and target.</summary>
            public void Connect(string nibName, NSObject source, XElement connection)
            {
                var destination = (string)connection.Attribute(connection.Name.LocalName == "action" ? "target" : "destination");
                var target = destination == null ? null : Objects.GetValueOrDefault(destination);
                if (connection.Name.LocalName == "action")
                {
                    var selector = new Selector((string)connection.Attribute("selector"));
                    if (source is NSControl control)
                        (control.Action, control.Target) = (selector, target);
                    else if (source is NSMenuItem item)
                        (item.Action, item.Target) = (selector, target);
                    return;
                }

                var property = (string)connection.Attribute("property");
                if (connection.Name.LocalName != "outlet" || target == null)
                    return;
                if (source is NSWindowController windowController && property == "window" && target is NSWindow window)
                    windowController.Window = window;
                else if (source is NSViewController viewController && property == "view" && target is NSView view)
                    viewController.View = view;
                else if (FindProperty(source.GetType(), property) is { CanWrite: true } info && info.PropertyType.IsInstanceOfType(target))
                    info.SetValue(source, target);
                else
                {
                    // A missing outlet, or one whose type does not fit, is logged and skipped.
                    // AppKit sets outlets by key-value coding and throws for a key the object does
                    // not have.
                    Console.Error.WriteLine($"[nib {nibName}] {source.GetType().Name} has no outlet \"{property}\" for a {target.GetType().Name}");
                    return;
                }

                target.OutletName ??= property;
            }

            private static PropertyInfo FindProperty(Type type, string name)
            {
                for (; type != null; type = type.BaseType)
                {
                    if (type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is { } property)
                        return property;
                }

                return null;
            }

            private static double Number(XElement element, string name) =>
                double.TryParse((string)element.Attribute(name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : 0;
        }
    }
}
