using System;
using System.Reactive.Linq;
using Autofac;
using ManicTime.Client.Licensing;

namespace ManicTime.Mac.Licensing
{
    /// <summary>
    /// Publishes the app's LicenseChangedEvent each time the licence is checked: at start, when a licence is saved,
    /// and as the trial's days are counted. Created with the container.
    /// </summary>
    internal class LicenseChangedEventPublisher : IDisposable
    {
        private readonly IDisposable _subscription;

        public LicenseChangedEventPublisher(IObservableLicenseStatus licenseStatus, IObserver<LicenseChangedEvent> licenseChangedEventObserver)
        {
            // The status at subscription is no change.
            _subscription = licenseStatus.Observe().Skip(1).Subscribe(_ => licenseChangedEventObserver.OnNext(new LicenseChangedEvent()));
        }

        public void Dispose() => _subscription.Dispose();
    }

    internal class LicenseChangedEventModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<LicenseChangedEventPublisher>().AutoActivate().SingleInstance();
        }
    }
}
