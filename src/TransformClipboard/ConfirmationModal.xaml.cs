/*
 * Shows a WPF dialog whose message is rendered as HTML in the Body browser control, with a row of
 * buttons built from ConfirmationModalAction values. A click records an action carrying the
 * button's label and IsForward flag, sets DialogResult and closes the window. ShowModal returns
 * that action, or Cancel when the dialog is closed any other way. The static helpers build and
 * show the dialog in one call, treating the message as HTML or as plain text to be encoded.
 * ConfirmationModalAction holds the label, forward flag, colors and tooltip, and compares by label
 * and flag (or by label alone against a string).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TransformClipboard
{
    /// <summary>
    /// Interaction logic for ConfirmationModal.xaml
    /// </summary>
    public partial class ConfirmationModal : Window
    {
        public ConfirmationModal(Window owner, string title, string message, bool MessageIsHTML, params ConfirmationModalAction[] buttons)
        {
            Owner = owner;
            InitializeComponent();
            Title = title;
            // Without buttons the dialog would have no way to answer, so a single Cancel button is
            // supplied.
            if (buttons == null || buttons.Length == 0)
                buttons = new[] { ConfirmationModalAction.Cancel };
            AddButtons(buttons);
            // Plain text is turned into HTML: its markup characters are encoded, a blank line (two
            // newlines) becomes a paragraph break and any remaining newline, CR or LF a line
            // break. The double newline must be replaced before the single one.
            if (!MessageIsHTML)
            {
                var endline = Environment.NewLine;
                // For example "a<b\r\n\r\nc" becomes "a&amp;lt;b<p/>c"-style encoded text: the
                // markup is escaped first, so the inserted <p/> and <br/> tags are the only
                // markup.
                message = System.Net.WebUtility.HtmlEncode(message ?? "").Replace(endline + endline, "<p/>").Replace(endline, "<br/>").Replace("\r", "<br/>").Replace("\n", "<br/>");
            }

            // Setting this navigates the browser control right away; the property has no getter.
            MessageHTML = message;
        }

        /// <summary>
        /// CSS wrapper for the generated HTML
        /// </summary>
        private static string BODY_WRAPPER = "<html><body style=\"background-color: #E1F0FF; padding: 10px;\"><div>{0}</div></body></html>";

        /// <summary>
        /// Stays null until a button is clicked, which is why ShowModal checks the dialog result
        /// before returning it.
        /// </summary>
        public ConfirmationModalAction Result { get; private set; }

        /// <summary>
        /// Hides Window.Title, so this logic runs only when assigned through a ConfirmationModal
        /// reference, as the constructor does. A null or empty title also removes the window frame;
        /// a non-empty one restores a single border.
        /// </summary>
        public new string Title
        {
            get { return base.Title; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    base.Title = "";
                    WindowStyle = WindowStyle.None;
                }
                else
                {
                    base.Title = value;
                    WindowStyle = WindowStyle.SingleBorderWindow;
                }
            }
        }

        /// <summary>
        /// The value becomes a format argument to BODY_WRAPPER, so braces inside the message are
        /// not treated as placeholders.
        /// </summary>
        public string MessageHTML
        {
            set
            {
                Body.NavigateToString(string.Format(BODY_WRAPPER, value));
            }
        }

        /// <summary>
        /// Add buttons to the button bar
        /// </summary>
        /// <param name="buttons"></param>
        public void AddButtons(ConfirmationModalAction[] buttons)
        {
            // Every button shares the same handler shape. It reads the label from Content and the
            // flag from the Tag dictionary that ToButton writes, so the "IsForward" key must match
            // in both places.
            foreach (var btn in buttons)
            {
                ButtonBar.Children.Add(
                    btn.ToButton(new RoutedEventHandler((o, t) =>
                    {
                        var button = (Button)o;
                        var tag = (Dictionary<string, object>)button.Tag;
                        // The recorded action has only label and flag, with no colors or tooltip.
                        // Equality ignores those, so Result still equals the matching static
                        // instance such as Yes.
                        Result = new ConfirmationModalAction(button.Content.ToString(), (bool)tag["IsForward"]);
                        DialogResult = true;
                        Close();
                    }))
                );
            }
        }

        public ConfirmationModalAction ShowModal()
        {
            // ShowDialog returns false or null when the window is closed without a button, for
            // example by its close box, and that maps to Cancel.
            if (ShowDialog() == true)
            {
                return Result;
            }

            return ConfirmationModalAction.Cancel;
        }

        #region Static

        public static ConfirmationModalAction ShowHTMLModal(Window owner, string title, string message, params ConfirmationModalAction[] buttons)
        {
            var dlg = new ConfirmationModal(owner, title, message, true, buttons);
            return dlg.ShowModal();
        }

        public static ConfirmationModalAction ShowTextModal(Window owner, string title, string message, params ConfirmationModalAction[] buttons)
        {
            var dlg = new ConfirmationModal(owner, title, message, false, buttons);
            return dlg.ShowModal();
        }
        #endregion    
    }

    /// <summary>
    /// Result of a modal dialog box
    /// </summary>
    public class ConfirmationModalAction : IEquatable<string>
    {
        public readonly string Value;
        public readonly bool IsForward;

        private ConfirmationModalAction() : this(string.Empty, false) { }
        public ConfirmationModalAction(string value, bool isForward) : this(value, isForward, null, null) { }
        public ConfirmationModalAction(string value, bool isForward, Color? foreColor, Color? backColor) : this(value, isForward, foreColor, backColor, null) { }
        public ConfirmationModalAction(string value, bool isForward, Color? foreColor, Color? backColor, string toolTip)
        {
            // Value is never null, so Width, GetHashCode and the equality checks can use it
            // without null checks.
            Value = value ?? "";
            IsForward = isForward;
            ForeColor = foreColor;
            BackgroundColor = backColor;
            ToolTip = toolTip ?? "";
        }

        public string ToolTip { get; set; }
        public Color? ForeColor { get; set; }
        public Color? BackgroundColor { get; set; }

        public double Width
        {
            get
            {
                // Allows 50 units per started block of 7 characters plus one extra block. "OK"
                // gives (1+1)*50 = 100, "Continue" (8 chars) gives (2+1)*50 = 150, and an empty
                // label gives 50.
                return ((Math.Ceiling(Value.Length / 7.00)) + 1) * 50;
            }
        }

        public Button ToButton(RoutedEventHandler action)
        {
            var retVal = new Button();
            // The label shown on the button is what the click handler reads back as the result's
            // Value.
            retVal.Content = ToString();
            retVal.Width = Width;
            retVal.Height = 23;
            retVal.Padding = new Thickness(3);
            retVal.BorderThickness = new Thickness(1);
            retVal.Margin = new Thickness(10, 0, 10, 0);
            // Carries the forward flag to the click handler, which has only the button to work
            // from.
            retVal.Tag = new Dictionary<string, object>() { { "IsForward", IsForward } };
            if (ForeColor != null)
                retVal.Foreground = new SolidColorBrush(ForeColor.Value);

            if (BackgroundColor != null)
                retVal.Background = new SolidColorBrush(BackgroundColor.Value);

            if (!string.IsNullOrWhiteSpace(ToolTip))
                retVal.ToolTip = ToolTip;

            if (action != null)
                retVal.Click += action;

            return retVal;
        }


        public override string ToString()
        {
            return this.Value;
        }

        public static bool IsNull(ConfirmationModalAction obj)
        {
            return Object.ReferenceEquals(obj, null);
        }

        public override int GetHashCode()
        {
            // Built from the same two fields Equals compares, so equal actions hash alike.
            return Value.GetHashCode() + IsForward.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is ConfirmationModalAction)) return false;
            var you = (ConfirmationModalAction)obj;
            // Compares label (ordinal) and forward flag only; colors and tooltip do not affect
            // equality.
            return this.Value == you.Value && this.IsForward == you.IsForward;
        }

        /// <summary>
        /// Compares the label only, so an action equals its label string whatever its IsForward
        /// value.
        /// </summary>
        public bool Equals(string other)
        {
            if (other == null) return false;
            return Value == other;
        }


        /// <summary>
        /// Null checks go through ReferenceEquals because using == here would call this operator
        /// again.
        /// </summary>
        public static bool operator ==(ConfirmationModalAction a, ConfirmationModalAction b)
        {
            var NullA = IsNull(a);
            var NullB = IsNull(b);
            //if both are null then return true
            if (NullA && NullB) return true;
            //if only 1 is null, return false
            if (NullA || NullB) return false;
            return a.Equals(b);
        }

        public static bool operator !=(ConfirmationModalAction a, ConfirmationModalAction b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Lets callers write result == "Yes": it is true for any action labelled exactly "Yes",
        /// forward or not, and true when both sides are null.
        /// </summary>
        public static bool operator ==(ConfirmationModalAction a, string b)
        {
            var NullA = IsNull(a);
            var NullB = b == null;
            //if both are null then return true
            if (NullA && NullB) return true;
            //if only 1 is null, return false
            if (NullA || NullB) return false;
            return a.Equals(b);
        }

        public static bool operator !=(ConfirmationModalAction a, string b)
        {
            return !(a == b);
        }

        /* Static *************************************************************/

        /// <summary>
        /// Cancel button for Modal
        /// </summary>
        public static readonly ConfirmationModalAction Cancel = new ConfirmationModalAction("Cancel", false);
        /// <summary>
        /// Yes button for Modal
        /// </summary>
        public static readonly ConfirmationModalAction Yes = new ConfirmationModalAction("Yes", true);
        /// <summary>
        /// No button for Modal
        /// </summary>
        public static readonly ConfirmationModalAction No = new ConfirmationModalAction("No", false);
        /// <summary>
        /// OK button for Modal
        /// </summary>
        public static readonly ConfirmationModalAction OK = new ConfirmationModalAction("OK", true);
        /// <summary>
        /// No return value from Modal
        /// </summary>
        public static readonly ConfirmationModalAction None = new ConfirmationModalAction("None", false);
    }
}
