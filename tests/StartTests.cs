/*
 * Starts the hosted page from a default page file that each case alters, then checks what happens
 * at start-up. It covers licence refusals, the page and form values that Utilities reports, and
 * how the visibility converter maps its inputs.
 */
using System;
using System.Windows;
using ActivityTimerApp.Converters;
using Crm;
using Xunit;

namespace ActivityTimerApp.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData("solution", "Please Deploy the Licensing Managed solution in CRM")]
        [InlineData("lantebex_licensing", "Enter License key")]
        [InlineData("nothing", "Please Purchase License from LANTEBEX")]
        public void RefusesWithoutAValidLicence(string removedEntity, string message)
        {
            // Each case removes one named record set from the organization and expects that record
            // set's own refusal message.
            FormPage page = Host.Start(file => file.Organization.Records.Remove(removedEntity));

            Assert.True(page.ControlHidden);
            // The messages must hold exactly this one entry, so a refusal adds no other message.
            Assert.Equal(new[] { message }, page.Messages);
            Assert.Null(Host.ViewModel.Setting);
        }

        [Theory]
        [InlineData("http://localhost:5555/contoso/main.aspx", false, "{6E2B8F5A-3C1D-4E7F-9A0B-1C2D3E4F5A6B}", "http://localhost:5555/contoso")]
        [InlineData("https://contoso.crm4.dynamics.com/main.aspx", false, "", "https://contoso.crm4.dynamics.com")]
        [InlineData("https://contoso.crm4.dynamics.com/main.aspx", true, "", "https://contoso.crm4.dynamics.com")]
        public void UtilitiesReadThePage(string documentUri, bool clientUrlOnly, string id, string serviceUrl)
        {
            Host.Start(file =>
            {
                file.Form.DocumentUri = documentUri;
                file.Form.ClientUrlOnly = clientUrlOnly;
                file.Form.Id = id;
                file.Form.FormType = 3;
                // Only the https cases set the organization server URL. In the http case the
                // expected service URL is the document URI without its trailing page segment.
                if (documentUri.StartsWith("https"))
                    file.Organization.ServerUrl = serviceUrl;
            });

            Assert.Equal(serviceUrl, Utilities.ServiceUrl);
            // An empty id must come back as Guid.Empty.
            Assert.Equal(id == "" ? Guid.Empty : new Guid(id), Utilities.EntityId);
            // The form type name keeps its default here, which reads back as task.
            Assert.Equal("task", Utilities.EntityName);
            Assert.Equal(3, Utilities.FormState);
        }

        /// <summary>
        /// Bool and int inputs are both accepted: false and 4 collapse, while true and 2 are
        /// visible.
        /// </summary>
        [Theory]
        [InlineData(false, Visibility.Collapsed)]
        [InlineData(4, Visibility.Collapsed)]
        [InlineData(true, Visibility.Visible)]
        [InlineData(2, Visibility.Visible)]
        public void ConverterCollapsesFalseAndDisabledForms(object value, Visibility expected)
        {
            Assert.Equal(expected, new BoolToVisibilityConverter().Convert(value, typeof(Visibility), null, null));
        }
    }
}
