/*
 * Wraps plain help text in minimal HTML, turning each newline into <br/>, or takes ready HTML, and
 * shows it in the dialog's browser control.
 */
using System.Windows;

namespace TransformClipboard
{
  public partial class HelpWindow : Window
  {
    public HelpWindow()
    {
      InitializeComponent();
      Title = $"{MainWindowVM.AppTitle} Help";
    }

    public string HelpText { set { HelpHtml = "<html><body><div>" + (value ?? "").Replace(System.Environment.NewLine, "<br/>") + "</div></body></html>"; } }

    public string HelpHtml { set { HtmlHelp.NavigateToString(value); } }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }
  }
}
