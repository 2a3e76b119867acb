/*
 * Provides HTTP message handlers on the Mac. An Autofac module registers one shared factory, and
 * each Create call builds a new HttpClientHandler that carries the given credentials.
 */
using Autofac;
using Oblatix.ManicTime.Shared.Http.HttpRequestSending;
using System.Net;
using System.Net.Http;

namespace ManicTime.Mac.HttpRequestSending;

public class HttpRequestSendingModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<MacHttpMessageHandlerFactory>().As<IHttpMessageHandlerFactory>().SingleInstance();
    }
}

public class MacHttpMessageHandlerFactory : IHttpMessageHandlerFactory
{
    public HttpMessageHandler Create(ICredentials credentials)
    {
        return new HttpClientHandler
        {
            Credentials = credentials
        };
    }
}
