/*
 * Tests the connection step and the licence client against the licence service that
 * Program.Services hosts, and against no service at all, which acts as an unreachable server.
 * CheckConnection returns the name of the last event the connection view model raised and checks
 * that IsProofConnectionSuccessful agrees with it. CanActivateLicense makes one asynchronous
 * licence call and waits for its completed event.
 */
using System;
using System.Threading;
using NASCommonResources;
using NASCrypt;
using TalveTor.NASWSLicense;
using TalveTor.ViewModels;
using Xunit;

namespace TalveTor.Tests
{
    /// <summary>The steps that ask the licence web service: connection and licence key.</summary>
    [Collection("Program")]
    public class ServiceStepTests
    {
        private const string LicenseKey = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY";

        private static string CheckConnection()
        {
            var connection = new LanreLixConnectionViewModel();
            string raised = null;
            connection.ConnectionCheckSucc += () => raised = "ConnectionCheckSucc";
            connection.ConnectionCheckFail += () => raised = "ConnectionCheckFail";
            // The event is read as soon as the call returns, so the check must raise its event
            // before CheckConnection returns.
            connection.CheckConnection(null);
            Assert.Equal(raised == "ConnectionCheckSucc", connection.IsProofConnectionSuccessful);
            return raised;
        }

        private static CanActivateLicenseCompletedEventArgs CanActivateLicense()
        {
            var license = new SiASWSILicenseClient();
            var completed = new ManualResetEventSlim();
            CanActivateLicenseCompletedEventArgs result = null;
            license.CanActivateLicenseCompleted += (sender, e) => { result = e; completed.Set(); };
            // The key goes to the service encrypted with the activation password from
            // LanreLixGlobals.
            license.CanActivateLicenseAsync(SiCASCrypt.EncryptString(LicenseKey, LanreLixGlobals.activationKeyPassWord));
            // Fails the test when no completed event comes within ten seconds.
            Assert.True(completed.Wait(10000));
            return result;
        }

        [Fact]
        public void TheConnectionIsProvenWhileTheServiceIsUp()
        {
            using (Program.Services())
            {
                Assert.Equal("ConnectionCheckSucc", CheckConnection());
            }
        }

        [Fact]
        public void AnUnreachableServiceFailsTheConnection()
        {
            Assert.Equal("ConnectionCheckFail", CheckConnection());
        }

        [Fact]
        public void TheLicenseServerRefusesTheKey()
        {
            using (Program.Services())
            {
                LicenseMessage message = CanActivateLicense().Result;

                // The hosted service answers the key with some other code and no content.
                Assert.NotEqual(LicenseMessageCodes.SuccessfulCanActivateLicense, message.MessageCode);
                Assert.NotEqual(LicenseMessageCodes.ExceptionMaxLicenseCountReached, message.MessageCode);
                Assert.Null(message.Content);
            }
        }

        [Fact]
        public void TheResultOfACallThatFailedThrowsItsError()
        {
            CanActivateLicenseCompletedEventArgs completed = CanActivateLicense();

            Assert.NotNull(completed.Error);
            // Without a hosted service the call fails, and as with any AsyncCompletedEventArgs,
            // reading Result then throws a TargetInvocationException that wraps Error.
            Assert.Throws<System.Reflection.TargetInvocationException>(() => completed.Result);
        }
    }
}
