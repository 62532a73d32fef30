/*
 * Checks that the Sanitiser formatter removes a token from formatted log output. Each case builds
 * a log event whose exception message holds the token, formats it into a string writer, and
 * compares the result with the expected presence. The Some helpers supply log events, templates
 * and unique values, and VpnLocation is a settable ILocation whose Ping cannot be used.
 */
using NUnit.Framework;
using Serilog;
using Serilog.Events;
using NorroFen.SudoVpnProviderExe;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VpnSDK.Enums;
using VpnSDK.Interfaces;

namespace NorroFen.SudoVpnProviderTests {
  [TestFixture]
  public class SanitiserTests {
    /// <summary>
    /// Every case that contains ZALNEVEL in any letter case expects it absent from the output,
    /// while plain text is expected to pass through unchanged.
    /// </summary>
    [Test]
    [TestCase("ZALNEVEL", false)]
    [TestCase("zalnevel", false)]
    [TestCase("ZalneVel", false)]
    [TestCase("ZALNEVEL message", false)]
    [TestCase("This is a ZALNEVEL message", false)]
    [TestCase("This is a message from ZALNEVEL", false)]
    [TestCase("Some Random Text", true)]
    public void Removes_ZALNEVEL_From_Logs(string token, bool messageContainsToken) {
      // Arrange
      var s = new Sanitiser();
      // The template comes from Some and never holds the token, so only the exception can carry it
      // into the output.
      var exception = new Exception(token);
      var logEvent = Some.LogEvent(level: LogEventLevel.Information, exception: exception);
      var writer = new StringWriter();

      // Act
      s.Format(logEvent, writer);

      // Assert
      Assert.That(writer.ToString().Contains(token) == messageContainsToken);
    }
  }

  static class Some {
    /// <summary>
    /// Shared by all helpers and incremented atomically, so each generated value is distinct even
    /// across parallel tests.
    /// </summary>
    static int Counter;

    public static string String(string tag = null) {
      // With no tag the result starts with the separator, for example "__1".
      return tag + "__" + Int();
    }

    public static int Int() {
      return Interlocked.Increment(ref Counter);
    }

    public static decimal Decimal() {
      return Int() + 0.123M;
    }

    public static LogEvent LogEvent(DateTimeOffset? timestamp = null, LogEventLevel level = LogEventLevel.Information, Exception exception = null) {
      // The timestamp defaults to the current local time, and the event has no properties.
      return new LogEvent(timestamp ?? DateTime.Now, level, exception, MessageTemplate(), Enumerable.Empty<LogEventProperty>());
    }

    public static MessageTemplate MessageTemplate() {
      var parser = new Serilog.Parsing.MessageTemplateParser();
      return parser.Parse(String());
    }
  }

  class VpnLocation : ILocation {
    public string Id { get; set; }

    public string CountryCode { get; set; }

    public string CityCode { get; set; }

    public string SearchName { get; set; }

    public ushort? PingMs { get; set; }

    public string Country { get; set; }

    public string City { get; set; }

    public List<NetworkConnectionType> AvailableProtocols { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;

    public Task<ushort?> Ping() {
      // Pinging is not supported, so any caller gets a NotSupportedException.
      throw new NotSupportedException();
    }
  }
}
