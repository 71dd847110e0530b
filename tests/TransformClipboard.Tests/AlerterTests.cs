/*
 * Checks how Alerter routes messages. Each subscriber list collects what its delegate receives, so
 * counts and contents show which alert types reached which subscriber. The tests cover how Debug
 * text is formatted, redirection to another alerter and to the process-wide StaticAlerter, and a
 * single alert raised under several flags at once.
 */
using System;
using System.Collections.Generic;
using Toolkit;
using Xunit;

namespace TransformClipboard.Tests
{
    public class AlerterTests
    {
        /// <summary>
        /// Builds a subscriber that records only the message text and drops the args, so the
        /// asserts see the text as the subscriber gets it.
        /// </summary>
        private static Alerter.AlertDelegate Into(List<string> messages)
        {
            return (message, args) => messages.Add(message);
        }

        [Fact]
        public void DebugReachesOnlyDebugSubscribers()
        {
            var debug = new List<string>();
            var info = new List<string>();
            var alerter = new Alerter();
            alerter.Subscribe(Alerter.AlertType.Debug, Into(debug), Alerter.AlertOptions.None);
            alerter.Subscribe(Alerter.AlertType.Info, Into(info));

            // Debug fills in its arguments and ends the text with Environment.NewLine, as the
            // first assert shows. IgnoreException also reaches Debug subscribers and carries the
            // exception message, while the Info subscriber gets nothing.
            alerter.Debug("Loaded {0} Transmogrifier(s)", 3);
            alerter.IgnoreException(new InvalidOperationException("boom"));

            Assert.Equal(2, debug.Count);
            Assert.Equal("Loaded 3 Transmogrifier(s)" + Environment.NewLine, debug[0]);
            Assert.Contains("boom", debug[1]);
            Assert.Empty(info);
        }

        [Fact]
        public void AlertsFollowSubscribedAndStaticAlerters()
        {
            var own = new List<string>();
            var other = new List<string>();
            var alerter = new Alerter();
            var otherAlerter = new Alerter();
            alerter.Subscribe(Alerter.AlertType.Debug, Into(own));
            otherAlerter.Subscribe(Alerter.AlertType.Debug, Into(other));

            // After alerter subscribes otherAlerter, its own Debug subscriber gets nothing and the
            // message goes to the other alerter's subscriber.
            alerter.Subscribe(otherAlerter);
            alerter.Debug("redirected");
            Assert.Empty(own);
            Assert.Single(other);

            // StaticAlerter is shared by the whole process, so it is saved here and restored in
            // finally. While alerter is set, DebugStatic reaches alerter's own list.
            var previous = Alerter.StaticAlerter;
            try
            {
                Alerter.StaticAlerter = alerter;
                Alerter.DebugStatic("static {0}", 1);
                Assert.Single(own);
                Assert.Contains("static 1", own[0]);
            }
            finally
            {
                Alerter.StaticAlerter = previous;
            }
        }

        [Fact]
        public void CombinedTypesAlertOncePerFlag()
        {
            var warn = new List<string>();
            var error = new List<string>();
            var all = new List<string>();
            var alerter = new Alerter();
            alerter.Subscribe(Alerter.AlertType.Warn, Into(warn));
            alerter.Subscribe(Alerter.AlertType.Error, Into(error));
            alerter.Subscribe(Alerter.AlertType.All, Into(all));

            // One call with two flags gives one message per flag. Warn and Error each get one
            // message tagged with its type, and the All subscriber gets both.
            alerter.Alert(Alerter.AlertType.Warn | Alerter.AlertType.Error, "careful");

            Assert.Single(warn);
            Assert.StartsWith("[Warn] ", warn[0]);
            Assert.Single(error);
            Assert.StartsWith("[Error] ", error[0]);
            Assert.Equal(2, all.Count);

            // Exception text is not a format string: its braces reach the subscriber as they are.
            alerter.Exception(new FormatException("Input string {0} was not in a correct format."));
            Assert.Equal(2, error.Count);
            Assert.Contains("Input string {0} was not in a correct format.", error[1]);
        }
    }
}
