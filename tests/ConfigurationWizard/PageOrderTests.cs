using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using static ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard.ConfigurationPage;
using Source = ManicTime.Client.ConfigurationWizard.ConfigurationSourceView.ConfigurationSource;

namespace Tests.ConfigurationWizard
{
    public class PageOrderTests
    {
        private readonly ConfigurationWizardController _controller = new ConfigurationWizardController(null);

        /// <summary>
        /// Each row gives the mode, the source picked on the ConfigurationSource page (null where
        /// the mode does not show that page), and the pages expected.
        /// </summary>
        public static TheoryData<ConfigurationMode, Source?, ConfigurationPage[]> Orders => new()
        {
            { ConfigurationMode.Full, Source.Local, [ConfigurationSource, LocalLicense, Finish] },
            { ConfigurationMode.Selector, Source.Server, [ConfigurationSource, ServerCredentials, LocalLicense, DeviceSelection, PublishSettings, Finish] },
            { ConfigurationMode.ServerContactingPoint, Source.Cloud, [ConfigurationSource, CloudCredentials, DeviceSelection, PublishSettings, Finish] },
            { ConfigurationMode.License, null, [LocalLicense, Finish] },
            { ConfigurationMode.Server, null, [ServerCredentials, LocalLicense, DeviceSelection, PublishSettings, Finish] }
        };

        [Theory]
        [MemberData(nameof(Orders))]
        public void EachModeShowsItsPagesInOrderAndTheSourceChosenItsOwn(ConfigurationMode mode, Source? source, ConfigurationPage[] expected)
        {
            var state = _controller.Start(mode, ConfigurationOpenReason.ByUser);
            var pages = new List<ConfigurationPage>();
            // A null current page gives the first page, and a null result ends the wizard.
            for (var page = _controller.GetNextPage(state, null); page != null; page = _controller.GetNextPage(state, page))
            {
                pages.Add(page.Value);
                // The source is set only once its page has been passed, as a user would pick it
                // there. The pages after it depend on it.
                if (page == ConfigurationPage.ConfigurationSource)
                    state = state with { ConfigurationSource = source };
            }

            Assert.Equal(expected, pages);
        }

        [Fact]
        public void EditingTheServerConnectionGoesBackToTheCredentialsPage()
        {
            var state = _controller.Start(ConfigurationMode.Full, ConfigurationOpenReason.General) with { ConfigurationSource = Source.Cloud };
            // Editing the connection goes back to the credentials page of the chosen source: Cloud
            // gives CloudCredentials, not ServerCredentials.
            Assert.Equal(CloudCredentials, _controller.GetNextPage(state, PublishSettings, ConfigurationResponseAction.EditServerConfiguration));
        }
    }
}
