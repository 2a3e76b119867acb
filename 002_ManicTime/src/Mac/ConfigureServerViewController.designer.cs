using System;
using Foundation;
using System.CodeDom.Compiler;

namespace ManicTime.Mac;

partial class ConfigureServerViewController
{
    [Action("OnConfigureServerClick:")]
    partial void OnConfigureServerClick(Foundation.NSObject obj);

    void ReleaseDesignerOutlets()
    {
    }
}
