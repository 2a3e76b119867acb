/*
 * Autofac module that registers VersionChecker as one instance shared by the whole container.
 */
using Autofac;

namespace ManicTime.Mac.StartupServices.VersionCheck
{
    internal class VersionCheckModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<VersionChecker>().SingleInstance();
        }
    }
}
