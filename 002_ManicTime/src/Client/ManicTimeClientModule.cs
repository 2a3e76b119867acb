using Autofac;
using ManicTime.Client.ApplicationControlling;

namespace ManicTime.Client
{
    public class ManicTimeClientModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // One shared controller, so its started list and its once-only exit hold
            // application-wide.
            builder.RegisterType<ApplicationController>().As<IApplicationController>().SingleInstance();
        }
    }
}
