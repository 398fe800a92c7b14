/*
 * Tests LogSink, which raises OnLog with a level, a message, an exception and the caller's sender,
 * and which formats the message only when someone is subscribed. One sink can relay another's
 * entries by subscribing its Log method. ExpandToLines turns an entry into LogLineItems: one for
 * each non-empty message line, followed by the exception's lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Orthogonal.TagCommon;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TagCommon.Tests
{
    public class LogTests
    {
        [Fact]
        public void EachLevelMethodRaisesOnLogWithItsLevelTextAndException()
        {
            LogSink sink = new LogSink();
            List<LogSinkEventArgs> got = new List<LogSinkEventArgs>();
            sink.OnLog += delegate(object s, LogSinkEventArgs e) { Assert.Equal("me", s); got.Add(e); };
            Exception ex = new InvalidOperationException("boom");

            // Each level method is called twice, first without and then with an exception, in the
            // order of the levels array, and Log is called last. So entry n has level levels[n /
            // 2] and carries the exception when n is odd; for example, entry 5 is Error with ex.
            sink.Info("me", "{0} of {1}", 3, 5);
            sink.Info("me", ex, "i");
            sink.Warn("me", "w");
            sink.Warn("me", ex, "w");
            sink.Error("me", "e");
            sink.Error("me", ex, "e");
            sink.Fatal("me", "f");
            sink.Fatal("me", ex, "f");
            sink.Debug("me", "d");
            sink.Debug("me", ex, "d");
            sink.Trace("me", "t");
            sink.Trace("me", ex, "t");
            sink.Log("me", ex, LogLevel.Warn, "{0}!", "log");

            LogLevel[] levels = { LogLevel.Info, LogLevel.Warn, LogLevel.Error, LogLevel.Fatal, LogLevel.Debug, LogLevel.Trace };
            for (int n = 0; n < 12; ++n)
            {
                Assert.Equal(levels[n / 2], got[n].Level);
                Assert.Same(n % 2 == 0 ? null : ex, got[n].Ex);
            }
            Assert.Equal("3 of 5", got[0].Message);
            Assert.Equal("log!", got[12].Message);
            Assert.Equal(LogLevel.Warn, got[12].Level);
            Assert.Same(ex, got[12].Ex);
        }

        [Fact]
        public void NothingIsFormattedWhenNobodySubscribed()
        {
            LogSink sink = new LogSink();
            // With no subscriber the bad format string is never formatted, so nothing throws; once
            // a handler is attached, the same call throws.
            sink.Error(this, "{3} has no argument");
            sink.OnLog += delegate { };
            Assert.Throws<FormatException>(() => sink.Error(this, "{3} has no argument"));
        }

        [Fact]
        public void RelayedEntryArrivesUnderTheNewSenderAsItIs()
        {
            LogSink child = new LogSink();
            LogSink parent = new LogSink();
            // Log has the handler's signature, so the parent re-raises each child entry under the
            // sender it arrived with, here this.
            child.OnLog += parent.Log;
            object sender = null;
            LogSinkEventArgs got = null;
            parent.OnLog += delegate(object s, LogSinkEventArgs e) { sender = s; got = e; };
            Exception ex = new IOException("disk");

            child.Info(this, "saved {0}", "{a}.xml");
            Assert.Same(this, sender);
            // The entry arrives already formatted, and the braces in the argument are not
            // formatted a second time.
            Assert.Equal("saved {a}.xml", got.Message);

            // Called directly, the given sender replaces the original one, while message, level
            // and exception pass through unchanged.
            parent.Log("parent", new LogSinkEventArgs("saved {a}.xml", ex, LogLevel.Warn));
            Assert.Equal("parent", sender);
            Assert.Equal("saved {a}.xml", got.Message);
            Assert.Equal(LogLevel.Warn, got.Level);
            Assert.Same(ex, got.Ex);
        }

        [Fact]
        public void ExpandToLinesGivesMessageLinesThenExceptionLines()
        {
            Exception ex;
            try { throw new InvalidOperationException("outer", new ArgumentException("inner")); }
            catch (Exception e) { ex = e; }
            // The message holds a tab, a CRLF, a blank line and a trailing newline; blank lines
            // are dropped and the tab is shown escaped, which leaves two message lines.
            LogSinkEventArgs args = new LogSinkEventArgs("first\tline\r\n\r\nsecond\n", ex, LogLevel.Error);

            LogLineItem[] lines = LogSinkEventArgs.ExpandToLines(this, args);

            string[] exLines = Utils.UnstringException(ex);
            Assert.Equal(2 + exLines.Length, lines.Length);
            Assert.Equal("first\\tline", lines[0].Line);
            Assert.Equal("second", lines[1].Line);
            Assert.Equal("InvalidOperationException outer", lines[2].Line);
            Assert.Equal("ArgumentException inner", lines[lines.Length - 1].Line);
            // ToString joins the time as yyMMdd HHmmss.ff, the level's initial, the sender's type
            // name and the line.
            Assert.Equal(args.Time.ToString("yyMMdd HHmmss.ff") + " E LogTests first\\tline", lines[0].ToString());

            // A second expansion leaves the array returned earlier unchanged.
            LogSinkEventArgs.ExpandToLines(null, new LogSinkEventArgs("other"));
            Assert.Equal("second", lines[1].Line);
        }

        [Fact]
        public void LogLineItemShowsANullSenderAsDashAndAStringAsItself()
        {
            DateTime t = new DateTime(2024, 3, 5, 7, 8, 9, 120);
            // The 120 milliseconds appear as .12 because ff keeps hundredths; a null sender prints
            // as a dash, and a string sender prints as its text instead of a type name.
            Assert.Equal("240305 070809.12 W - x", new LogLineItem(null, t, LogLevel.Warn, "x").ToString());
            Assert.Equal("240305 070809.12 T parent x", new LogLineItem("parent", t, LogLevel.Trace, "x").ToString());
        }
    }
}
