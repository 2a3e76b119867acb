// Stand-in for Foundation's NSObject and the binding attributes of the macOS bindings. Objects are plain
// managed objects; Dispose releases nothing. InvokeOnMainThread runs through the main loop of NSApplication.Main.
using System.Globalization;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) => Name = name;

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector) => Selector = selector;

        public string Selector { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OutletAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActionAttribute : Attribute
    {
        public ActionAttribute(string selector) => Selector = selector;

        public string Selector { get; }
    }

    /// <summary>The archive a nib object is created from; the nib loader sets the properties itself.</summary>
    public class NSCoder : NSObject
    {
        internal NSCoder()
        {
        }
    }

    public class NSObject : IDisposable
    {
        private static int _lastUiId;
        private int _uiId;

        public NSObject()
        {
        }

        /// <summary>The outlet name this object was connected to in its nib (window server names).</summary>
        internal string OutletName { get; set; }

        /// <summary>The owner of the nib this object came from (first target of its actions).</summary>
        internal NSObject NibOwner { get; set; }

        /// <summary>The window server's "#n" name of an object without an outlet.</summary>
        internal int UiId => _uiId != 0 ? _uiId : _uiId = Interlocked.Increment(ref _lastUiId);

        public virtual void AwakeFromNib()
        {
        }

        public void InvokeOnMainThread(Action action) => MainLoop.Invoke(action);

        public void BeginInvokeOnMainThread(Action action) => MainLoop.BeginInvoke(action);

        public static NSObject FromObject(object obj) => obj switch
        {
            null => null,
            NSObject o => o,
            string s => new NSString(s),
            bool b => new NSNumber(b),
            int or long or short or byte or uint or ulong or ushort or sbyte => new NSNumber(Convert.ToInt64(obj)),
            float or double or decimal => new NSNumber(Convert.ToDouble(obj, CultureInfo.InvariantCulture)),
            _ => throw new ArgumentException($"Cannot convert {obj.GetType()} to an NSObject", nameof(obj)),
        };

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
