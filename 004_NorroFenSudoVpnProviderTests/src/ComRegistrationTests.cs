/*
 * Checks that ComRegistration refuses a class without a Guid attribute, and that disposing it
 * revokes every class object it registered with the COM runtime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Moq;
using NUnit.Framework;
using Serilog;
using Serilog.Events;
using NorroFen.SudoVpnProviderExe;

namespace NorroFen.SudoVpnProviderTests
{
    [TestFixture]
    public class ComRegistrationTests
    {
        /// <summary>
        /// The HRESULT that CoRevokeClassObject returns for an unregistered cookie; unchecked lets
        /// this value above int.MaxValue become a negative int.
        /// </summary>
        const int CO_E_OBJNOTREG = unchecked((int)0x800401FB);

        [DllImport("ole32.dll")]
        static extern int CoRevokeClassObject(int register);

        class ClassWithoutGuid { }

        [Test]
        public void RegisterClass_Throws_When_Class_Has_No_Guid()
        {
            var e = Assert.Throws<Exception>(() => new ComRegistration().RegisterClass<ClassWithoutGuid>());
            Assert.That(e.Message, Is.EqualTo($"Class {typeof(ClassWithoutGuid)} does not have a guid attribute."));
        }

        /// <summary>
        /// The cookies are read from what RegisterClass logs, as /Run prints them; once Dispose has
        /// run, the COM runtime no longer knows any of them.
        /// </summary>
        [Test]
        public void Dispose_Revokes_The_Registered_Class_Objects()
        {
            var cookies = new List<int>();
            var logMock = new Mock<ILogger>();
            // IsEnabled must return true so that Serilog's level check passes the Information
            // writes on to the mocked Write.
            logMock.Setup(x => x.IsEnabled(It.IsAny<LogEventLevel>())).Returns(true);
            logMock.Setup(x => x.Write(LogEventLevel.Information, It.IsAny<string>()))
                .Callback<LogEventLevel, string>((level, message) =>
                {
                    // The prefix is eight characters long, so the rest of the message is parsed as
                    // the cookie.
                    if (message.StartsWith("Cookie: ")) cookies.Add(int.Parse(message.Substring(8)));
                });
            Log.Logger = logMock.Object;

            var registration = new ComRegistration();
            registration.RegisterClass<DefaultVpnProvider>();
            registration.RegisterClass<KillSwitchOptions>();
            registration.Dispose();

            // Two registered classes must give two distinct cookies; Distinct keeps a repeated log
            // line from being counted twice.
            Assert.That(cookies.Distinct().Count(), Is.EqualTo(2));
            Assert.That(cookies.Distinct().Select(CoRevokeClassObject), Is.All.EqualTo(CO_E_OBJNOTREG));
        }
    }
}
