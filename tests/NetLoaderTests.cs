using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EVDEVAN.Core.Forms;
using EVDEVAN.Licensing;
using JALLALIO.NetLoader;
using Xunit;
using Download = JALLALIO.NetLoader.Download.Configuration;

namespace EVDEVAN.Tests
{
    public class NetLoaderTests
    {
        static string Status(GUILoader form)
        {
            // an error turns the debug display on, and with it a message box for the next error
            Private.Set(form, "guil_display_debug", false);
            return Private.Get<ToolStripStatusLabel>(form, "lbl_Status").Text;
        }

        [Fact]
        public void LaunchFromTheWebStopsAtTheDeploymentLicenceCheck()
        {
            string cwd = Environment.CurrentDirectory;
            using (var web = new TestWeb())
            {
                Environment.SetEnvironmentVariable("NETLOADER_ACTIVATION_URI", web.BaseUri + "NetLoader.application?UTSeXpressNet&InstanceConfiguration.html");
                Environment.SetEnvironmentVariable("NETLOADER_DATA_DIRECTORY", TestWeb.TempFolder());
                Environment.CurrentDirectory = TestWeb.TempFolder();
                try
                {
                    using (var form = new GUILoader())
                    {
                        form.Show();
                        Assert.Equal("Contact: support@example.com", Private.Get<Label>(form, "lbl_ContactEmail").Text);
                        Assert.Equal("Phone: +1 555 0100", Private.Get<Label>(form, "lbl_ContactPhone").Text);
                        Assert.Equal("Invalid deployment license for application UTSeXpressNet - Click Error button for more info", Status(form));
                        Assert.IsType<LicenseException>(Private.Get<Exception>(form, "guil_last_exception"));
                        Assert.True(Private.Get<Button>(form, "btn_ShowError").Visible);
                    }
                }
                finally
                {
                    Environment.SetEnvironmentVariable("NETLOADER_ACTIVATION_URI", null);
                    Environment.SetEnvironmentVariable("NETLOADER_DATA_DIRECTORY", null);
                    Environment.CurrentDirectory = cwd;
                }
            }
        }

        static GUILoader LoaderBehindTheCheck(TestWeb web, string data, string code)
        {
            var form = new GUILoader();
            Private.Set(form, "guil_application_data_directory", data);
            Private.Set(form, "guil_application_code_directory", code);
            Private.Get<TextBox>(form, "tb_ApplicationUri").Text = web.BaseUri + "UTSeXpressNet/";
            Private.Get<TextBox>(form, "tb_ParametersPage").Text = "InstanceConfiguration.html";
            Assert.True((bool)Private.Call(form, "DownloadApplicationConfiguration"));
            return form;
        }

        [Fact]
        public void BehindTheCheckTheApplicationIsFetchedConfiguredAndStarted()
        {
            string data = TestWeb.TempFolder(), code = TestWeb.TempFolder();
            using (var web = new TestWeb())
            using (var form = LoaderBehindTheCheck(web, data, code))
            {
                Assert.True((bool)Private.Call(form, "DownloadApplicationFiles"));
                Assert.True(File.Exists(Path.Combine(code, "SampleApplication.exe")));

                Assert.True((bool)Private.Call(form, "RetrieveInstanceConfiguration"));
                Assert.Equal(new[] { "[Host]", "Name=HOST1", "Port=102", "[Session]", "Terminal=UTS01", "Rows=24" },
                    File.ReadAllLines(Path.Combine(data, "UTSeXpressNet.ini")));

                Assert.True((bool)Private.Call(form, "DispatchApplication"));
                string started = Path.Combine(code, "started.txt");
                for (int i = 0; i < 200 && !File.Exists(started); i++)
                    Thread.Sleep(100);
                Thread.Sleep(200);
                Assert.Equal("-config:" + data + "\\UTSeXpressNet.ini\n-station:UTS01\n-quiet", File.ReadAllText(started));
            }
        }

        [Fact]
        public void BehindTheCheckBadNamesAndPagesAreRefused()
        {
            string data = TestWeb.TempFolder(), code = TestWeb.TempFolder();
            using (var web = new TestWeb())
            using (var form = LoaderBehindTheCheck(web, data, code))
            {
                var download = Private.Get<Download.ConfigRoot>(form, "guil_download_config_root");
                download.Download = new[] { "../outside.exe" };
                Assert.False((bool)Private.Call(form, "DownloadApplicationFiles"));
                Assert.StartsWith("Error downloading the application code files", Status(form));
                Assert.IsType<InvalidDataException>(Private.Get<Exception>(form, "guil_last_exception"));

                // kept as XML, cut to its ConfigRoot
                download.ParameterPassing.Encoding = Download.ParameterEncoding_Type.XML;
                download.ParameterPassing.Name = "instance.xml";
                Assert.True((bool)Private.Call(form, "RetrieveInstanceConfiguration"));
                string[] kept = File.ReadAllLines(Path.Combine(data, "instance.xml"));
                Assert.StartsWith("<?xml", kept[0]);
                Assert.Equal("<ConfigRoot>", kept[1]);
                Assert.Equal("</ConfigRoot>", kept[kept.Length - 1]);

                var page = Private.Get<TextBox>(form, "tb_ParametersPage");
                File.WriteAllText(Path.Combine(web.Root, "UTSeXpressNet", "Error.html"),
                    "<html>\n<ConfigRoot>\n  <WebPageErrorMessage>No such instance</WebPageErrorMessage>\n</ConfigRoot>\n</html>\n");
                page.Text = "Error.html";
                Assert.False((bool)Private.Call(form, "RetrieveInstanceConfiguration"));
                Assert.Equal("See received XML for <WebPageErrorMessage ...", Status(form));

                File.WriteAllText(Path.Combine(web.Root, "UTSeXpressNet", "Plain.txt"), "no markup here");
                page.Text = "Plain.txt";
                Assert.False((bool)Private.Call(form, "RetrieveInstanceConfiguration"));
                Assert.StartsWith("Could not preprocess application instance configuration", Status(form));

                download.ParameterPassing.Name = "../outside.xml";
                Assert.False((bool)Private.Call(form, "RetrieveInstanceConfiguration"));
                Assert.StartsWith("Application instance configuration file name is invalid", Status(form));
            }
        }

        [Fact]
        public void ErrorButtonShowsTheWholeChain()
        {
            using (var form = new GUILoader())
            {
                Private.Set(form, "guil_last_exception", new ApplicationException("outer", new InvalidOperationException("inner")));
                Private.Call(form, "btn_ShowError_Click", form, EventArgs.Empty);
                using (var display = Application.OpenForms.OfType<ExceptionDisplay>().Single())
                {
                    string text = display.Controls[0].Text;
                    Assert.Contains("System.ApplicationException: outer", text);
                    Assert.Contains("System.InvalidOperationException: inner", text);
                }
            }
        }
    }
}
