/*
 * Each test gets a fresh class instance from xUnit, so each one starts its own ServiceControlStub
 * on a free loopback port and its own ServiceControlInterface client over BasicHttpBinding;
 * Dispose closes both. Most client operations report through a Completed event: Run subscribes,
 * starts the call, waits up to 30 s and returns the event's result. GetLicenseList uses its own
 * event type and is wrapped the same way in LicenseList, while ImportLicense and ExportLicense
 * throw directly. The tests cover adding, replacing, activating and deleting configurations,
 * application settings, licence import and export, calls with no service listening, and a service
 * that starts after the client.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using EVDEVAN.Core;
using EVDEVAN.Core.Service;
using EVDEVAN.Core.WCF;
using EVDEVAN.Licensing.Consumer;
using EVDEVAN.Stubs;
using Xunit;

namespace EVDEVAN.Tests
{
    public class ServiceControlTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the port is chosen before the
        /// stub is started on it.
        /// </summary>
        readonly int port = FreePort();
        readonly ServiceHost host;
        readonly ServiceControlInterface client;

        public ServiceControlTests()
        {
            host = ServiceControlStub.Start(port, "EVDEVAN");
            client = ServiceControlInterface.GetServiceControlInterface(new BasicHttpBinding(), "127.0.0.1", (uint)port, "EVDEVAN");
        }

        public void Dispose()
        {
            client.Close();
            host.Close();
        }

        /// <summary>
        /// Binding port 0 makes the system pick a free port, and the probe releases it before the
        /// number is returned.
        /// </summary>
        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Starts an operation and waits for the completed event it reports through.</summary>
        static ServiceControlInterfaceOperationResult Run(Action<ServiceControlInterface.ControlFunctionCompletedHandler> subscribe, Action start)
        {
            ServiceControlInterfaceOperationResult result = null;
            var done = new ManualResetEventSlim();
            // The handler is attached before the call starts, so a completion that arrives at once
            // is not missed. Handlers stay subscribed, so earlier Run calls' handlers fire again
            // on later completions, but they only touch their own locals.
            subscribe((s, e) => { result = e; done.Set(); });
            start();
            // The 30 s cap turns a call that never completes into a failed assertion instead of a
            // hung test.
            Assert.True(done.Wait(30000));
            return result;
        }

        ServiceControlInterfaceOperationResult Name(ConfigurationType type, ConfigurationUse use)
        {
            return Run(h => client.RetrieveConfigurationNameCompleted += h, () => client.RetrieveConfigurationName(type, use));
        }

        ServiceControlInterfaceOperationResult Retrieve(string name)
        {
            return Run(h => client.RetrieveConfigurationCompleted += h, () => client.RetrieveConfiguration(ConfigurationType.Service, name));
        }

        [Fact]
        public void ConfigurationsAreKeptActivatedAndDeleted()
        {
            Assert.Null(Run(h => client.AddConfigurationCompleted += h, () => client.AddConfiguration(ConfigurationType.Service, "A", "<a/>")).Exception);
            Run(h => client.AddConfigurationCompleted += h, () => client.AddConfiguration(ConfigurationType.Service, "B", "<b/>"));
            Assert.Equal("<a/>", Retrieve("A").ReturnedConfiguration);
            Assert.Null(Run(h => client.ReplaceConfigurationCompleted += h, () => client.ReplaceConfiguration(ConfigurationType.Service, "A", "<a2/>")).Exception);
            Assert.Equal("<a2/>", Retrieve("A").ReturnedConfiguration);

            // The assertions below show that flags (true, false) make A the Running configuration
            // and (false, true) make B the Restart one.
            Run(h => client.ActivateConfigurationCompleted += h, () => client.ActivateConfiguration(ConfigurationType.Service, "A", true, false));
            Run(h => client.ActivateConfigurationCompleted += h, () => client.ActivateConfiguration(ConfigurationType.Service, "B", false, true));
            Assert.Equal("A", Name(ConfigurationType.Service, ConfigurationUse.Running).ReturnedConfigurationName);
            Assert.Equal("B", Name(ConfigurationType.Service, ConfigurationUse.Restart).ReturnedConfigurationName);

            // Deleting B with both flags set leaves A running. Retrieving B afterwards reports a
            // WCFException wrapping KeyNotFoundException.
            Assert.Null(Run(h => client.DeleteConfigurationCompleted += h, () => client.DeleteConfiguration(ConfigurationType.Service, "B", true, true)).Exception);
            Assert.Equal("A", Name(ConfigurationType.Service, ConfigurationUse.Running).ReturnedConfigurationName);
            var gone = Retrieve("B").Exception;
            Assert.IsType<WCFException>(gone);
            Assert.IsType<KeyNotFoundException>(gone.InnerException);
            // a fault that carries a WCFException comes back as one
            Assert.IsType<KeyNotFoundException>(new WCFFault(gone).Reconstitute().InnerException);
            // Activation from XML takes a configuration type and the XML itself, with no stored
            // name, and completes through the same activation event.
            Assert.Null(Run(h => client.ActivateConfigurationCompleted += h, () => client.ActivateConfigurationFromXML(ConfigurationType.log4Net, "<log4net/>")).Exception);
        }

        [Fact]
        public void SettingsAreUpdatedAndUnknownOnesRefused()
        {
            ServiceControlInterfaceOperationResult ok = Run(h => client.UpdateApplicationSettingCompleted += h, () => client.UpdateApplicationSetting("InstanceName", "North"));
            Assert.Null(ok.Exception);
            // A setting update reports no configuration type, so ConfigurationType comes back as
            // Unknown.
            Assert.Equal(ConfigurationType.Unknown, ok.ConfigurationType);
            var refused = Run(h => client.UpdateApplicationSettingCompleted += h, () => client.UpdateApplicationSetting("NoSuchSetting", "x")).Exception;
            // An unknown setting name is reported through the event, not thrown, with a
            // KeyNotFoundException inside.
            Assert.IsType<KeyNotFoundException>(refused.InnerException);
        }

        AsyncCompletedEventArgs<LicenseContainer> LicenseList()
        {
            AsyncCompletedEventArgs<LicenseContainer> result = null;
            var done = new ManualResetEventSlim();
            client.GetLicenseListCompleted += (s, e) => { result = e; done.Set(); };
            client.GetLicenseList();
            Assert.True(done.Wait(30000));
            return result;
        }

        [Fact]
        public void LicencesWithAKeyNotShippedAreReportedAsErrors()
        {
            Assert.Empty(LicenseList().Result);

            // The blob is the licence's fields joined with "||" and signed with the test key from
            // LicensingTests. Its last field names the key container that the import then fails to
            // find.
            string blob = string.Join("||", "", "1", "Customer", "2030-12-31", "2026-01-01", "Licensee", "Emulator", "77", "", "1.00", "", "Test.Keys");
            var license = new License { LicenseBlob = blob, LicenseSignature = LicensingTests.Sign(blob) };
            license.PublicKey = LicensingTests.PublicKey;
            string xml = license.Serialize();
            // ImportLicense throws directly instead of reporting through an event. The failed
            // import stores nothing: the list stays empty, and exporting 77, the value placed in
            // the blob, finds no such licence.
            var import = Assert.Throws<WCFException>(() => client.ImportLicense(xml));
            Assert.Equal("Key container in license key was not found", import.InnerException.Message);

            Assert.Empty(LicenseList().Result);
            Assert.IsType<KeyNotFoundException>(Assert.Throws<WCFException>(() => client.ExportLicense("77")).InnerException);
        }

        [Fact]
        public async Task LicenceCallsRetryThenFailWhenNoServiceAnswers()
        {
            // Nothing listens on this port. Both synchronous calls run on tasks started together,
            // and each must end in a CommunicationException or a type derived from it.
            int none = FreePort();
            var export = ServiceControlInterface.GetServiceControlInterface(new BasicHttpBinding(), "127.0.0.1", (uint)none, "EVDEVAN");
            var import = ServiceControlInterface.GetServiceControlInterface(new BasicHttpBinding(), "127.0.0.1", (uint)none, "EVDEVAN");
            var exporting = Assert.ThrowsAnyAsync<CommunicationException>(() => Task.Run(() => export.ExportLicense("77")));
            var importing = Assert.ThrowsAnyAsync<CommunicationException>(() => Task.Run(() => import.ImportLicense("<License/>")));
            await exporting;
            await importing;
        }

        [Fact]
        public void ClientReconnectsWhenTheServiceComesUpLate()
        {
            int late_port = FreePort();
            var late = ServiceControlInterface.GetServiceControlInterface(new BasicHttpBinding(), "127.0.0.1", (uint)late_port, "EVDEVAN");
            ServiceHost late_host = null;
            // The timer fires once, after 1000 ms (period Infinite), and only then starts the stub
            // on the port the client already uses. The call must still complete without an
            // exception inside Run's 30 s, and a fresh stub reports *None* as the running
            // configuration.
            var starter = new Timer(_ => late_host = ServiceControlStub.Start(late_port, "EVDEVAN"), null, 1000, Timeout.Infinite);
            try
            {
                var result = Run(h => late.RetrieveConfigurationNameCompleted += h, () => late.RetrieveConfigurationName(ConfigurationType.Service, ConfigurationUse.Running));
                Assert.Null(result.Exception);
                Assert.Equal("*None*", result.ReturnedConfigurationName);
            }
            finally
            {
                // late_host stays null if the timer never fired, hence the null-conditional close.
                starter.Dispose();
                late.Close();
                late_host?.Close();
            }
        }
    }
}
