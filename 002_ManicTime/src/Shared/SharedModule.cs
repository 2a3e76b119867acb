using Autofac;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Oblatix.ManicTime.Shared
{
    public class SharedModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // One shared registry, so every Add lands in the same list.
            builder.RegisterType<StartupServiceRegistry>().As<IStartupServiceRegistry>().SingleInstance();
        }
    }
}
