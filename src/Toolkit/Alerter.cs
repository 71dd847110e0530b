/*
 * Routes text alerts to delegates subscribed per alert level, formatting each message with
 * optional type, date, time and thread prefixes. An alert for several levels is split into single
 * levels, and each subscriber registered for exactly that level receives its own formatted copy.
 * Instance calls use the subscriber list of the alerter set by Subscribe(Alerter), which starts as
 * the instance itself. Static calls use StaticAlerter and do nothing while it is null. Empty
 * messages are dropped, and exceptions from subscribers are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Toolkit
{
    public class Alerter
    {        
        /// <summary>
        /// Each level is one bit, so levels can be combined and ForEachAlertType can split a
        /// combination back into single levels.
        /// </summary>
        [Flags]
        public enum AlertType
        {
            None = 0,
            Debug = 1 << 0,
            Trace = 1 << 1,
            Info = 1 << 2,
            Warn = 1 << 3,
            Error = 1 << 4,
            All = Debug | Trace | Info | Warn | Error
        }

        /// <summary>
        /// All covers the date, time and thread prefixes but not AppendType.
        /// </summary>
        [Flags]
        public enum AlertOptions
        {
            None = 0,
            AppendTime = 1 << 0,
            AppendDate = 1 << 1,
            AppendThread = 1 << 2,
            AppendType = 1 << 3,
            All = AppendTime | AppendDate | AppendThread
        }

        private static readonly AlertDelegate DEFAULT_ALERT_DELGATE = (s, p) => { };

        private static readonly AlertOptions DEFAULT_OPTIONS = AlertOptions.AppendTime | AlertOptions.AppendType;

        public static Alerter StaticAlerter { get; set; }

        private readonly AlertOptions options;

        /// <summary>
        /// The alerter whose subscribers receive this instance's alerts; it is this instance until
        /// Subscribe(Alerter) changes it.
        /// </summary>
        private Alerter alerter;

        public Alerter() : this(DEFAULT_OPTIONS)
        {
        }

        public Alerter(AlertOptions options)
        {
            SubscribedAlerters = new List<SubscribedAlerter>();
            this.options = options;
            alerter = this;
            // The constructor's options apply only to this placeholder Trace subscriber, whose
            // delegate discards every message; later subscribers carry their own options.
            SubscribedAlerters.Add(new SubscribedAlerter(AlertType.Trace, DEFAULT_ALERT_DELGATE, options));
        }

        private class SubscribedAlerter
        {
            public AlertType alertType;
            public AlertDelegate alertDelegate;
            public AlertOptions alertOptions;

            public SubscribedAlerter(AlertType alertType, AlertDelegate alertDelegate) : this(alertType, alertDelegate, DEFAULT_OPTIONS) { }

            public SubscribedAlerter(AlertType alertType, AlertDelegate alertDelegate, AlertOptions alertOptions)
            {
                this.alertType = alertType;
                this.alertDelegate = alertDelegate;
                this.alertOptions = alertOptions;
            }
        }

        private List<SubscribedAlerter> SubscribedAlerters = new List<SubscribedAlerter>();

        /// <summary>
        /// Alert then uses the other alerter's subscriber list instead of this one's. Passing null
        /// silences this instance, because AlertSingle returns on a null alerter.
        /// </summary>
        public void Subscribe(Alerter alerter)
        {
            this.alerter = alerter;
        }

        public void Subscribe(AlertType alertType, AlertDelegate alertDelegate)
        {
            Subscribe(alertType, alertDelegate, DEFAULT_OPTIONS);
        }

        /// <summary>
        /// A subscription for All is stored as one entry per single level, because AlertSingle
        /// matches entries against one level at a time. Nothing checks for duplicates, so
        /// subscribing the same delegate twice delivers each message twice.
        /// </summary>
        public void Subscribe(AlertType alertType, AlertDelegate alertDelegate, AlertOptions optionsOverride)
        {
            if (alertType == AlertType.None)
            {
                // No need to add an alerter
                return;
            }
            else if (alertType == AlertType.All)
            {
                ForEachAlertType((a) =>
                {
                    SubscribedAlerters.Add(new SubscribedAlerter(a, alertDelegate, optionsOverride));
                });
            }   //  if
            else
            {
                SubscribedAlerters.Add(new SubscribedAlerter(alertType, alertDelegate, optionsOverride));
            }   //  else
        }   //  func: Subscribe

        /// <summary>
        /// Subscribers are invoked with the finished message and no arguments, because BuildMessage
        /// has already done the formatting.
        /// </summary>
        public delegate void AlertDelegate(string message, params object[] args);

        public void Debug(string message, params object[] args)
        {
            Alert(AlertType.Debug, message, args);
        }   //  func: Debug

        public static void DebugStatic(string message, params object[] args)
        {
            AlertStatic(AlertType.Debug, message, args);
        }

        public void Info(string message, params object[] args)
        {
            Alert(AlertType.Info, message, args);
        }   //  func: Info

        public void Warn(string message, params object[] args)
        {
            Alert(AlertType.Warn, message, args);
        }   //  func: Warn

        public void Error(string message, params object[] args)
        {
            Alert(AlertType.Error, message, args);
        }   //  func: Error

        public void Exception(Exception ex)
        {
            Alert(AlertType.Error, ex.ToString());
        }   //  func: Exception

        public void IgnoreException(Exception ex)
        {
            Debug(ex.ToString());
        }   //  func: IgnoreException

        /// <summary>
        /// alertType may combine levels. For example, Warn | Error sends one copy to Warn
        /// subscribers and one to Error subscribers, each headed with its own level.
        /// </summary>
        public void Alert(AlertType alertType, string message, params object[] args)
        {
            ForEachAlertType(alertType, (a) =>
            {
                AlertSingle(alerter, a, message, args);
            });
        }   //  func: Alert

        public static void AlertStatic(AlertType alertType, string message, params object[] args)
        {
            ForEachAlertType(alertType, (a) =>
            {
                AlertSingle(StaticAlerter, a, message, args);
            });
        }

        /// <summary>
        /// Example with AppendType | AppendTime at Debug: "[Debug] @ 14:05:09.123 ", a line break,
        /// then the message and a final line break. With AppendType alone, foundOption stays false,
        /// giving "[Debug] message" on one line.
        /// </summary>
        private static string BuildMessage(AlertType alertType, AlertOptions alertOptions, string message, params object[] args)
        {
            StringBuilder sbMsg = new StringBuilder();
            DateTime dtNow = DateTime.Now;
            bool foundOption = false;
                                    
            if (alertOptions.HasFlag(AlertOptions.AppendType))
            {
                sbMsg.Append("[").Append(alertType).Append("] ");
            }   //  if

            if (alertOptions.HasFlag(AlertOptions.AppendDate) || alertOptions.HasFlag(AlertOptions.AppendTime))
            {
                List<string> dateFormat = new List<string>();
                if (alertOptions.HasFlag(AlertOptions.AppendDate)) { dateFormat.Add("yyyy-MM-dd"); }
                if (alertOptions.HasFlag(AlertOptions.AppendTime)) { dateFormat.Add("HH:mm:ss.fff"); }
                sbMsg.Append("@ ").Append(dtNow.ToString(String.Join(" ", dateFormat))).Append(" ");                
                foundOption = true;
            }   //  if

            if (alertOptions.HasFlag(AlertOptions.AppendThread))
            {
                sbMsg.Append("(").Append(Thread.CurrentThread.ManagedThreadId).Append(") ");
                foundOption = true;
            }   //  if

            // Date, time and thread prefixes get their own line above the message; a type prefix
            // alone stays on the message's line.
            if (foundOption)
            {
                sbMsg.AppendLine();
            }   //  if

            // Message is a composite format string only when arguments are given, so text such
            // as an exception's is taken as it is, braces and all.
            if (args != null && args.Length > 0)
                sbMsg.AppendFormat(message, args);
            else
                sbMsg.Append(message);
            sbMsg.AppendLine();

            return sbMsg.ToString();
        }   //  func: BuildMessage

        /// <summary>
        /// Each subscriber gets a message built with its own options. A failure while formatting or
        /// delivering for one subscriber is swallowed so the rest still receive theirs; a format
        /// error in message therefore produces no output at all.
        /// </summary>
        private static void AlertSingle(Alerter ale, AlertType alertType, string message, params object[] args)
        {
            if (ale == null || ale.SubscribedAlerters == null || String.IsNullOrEmpty(message))
            {
                return;
            }   //  if

            foreach (var sa in ale.SubscribedAlerters.Where(sa => sa.alertType == alertType))
            {
                try
                {
                    string msg = BuildMessage(alertType, sa.alertOptions, message, args);
                    sa.alertDelegate.Invoke(msg);
                }
                catch (Exception)
                {
                }
            }   //  foreach
        }   //  func: AlertSingle

        /// <summary>
        /// Enum.GetValues returns the levels in ascending numeric order, so a combination is
        /// handled Debug, Trace, Info, Warn, Error.
        /// </summary>
        private static void ForEachAlertType(AlertType types, Action<AlertType> action)
        {
            foreach (var a in (AlertType[])Enum.GetValues(typeof(AlertType)))
            {
                // None is skipped because HasFlag(None) is true for every value, and All because
                // it is not a single level.
                if (types.HasFlag(a) && (a != AlertType.All) && (a != AlertType.None))
                {
                    action.Invoke(a);
                }
            }
        }   //  func: ForEachAlertType

        private static void ForEachAlertType(Action<AlertType> action)
        {
            ForEachAlertType(AlertType.All, action);
        }   //  func: ForEachAlertType

    }   //  class: Alerter
}
