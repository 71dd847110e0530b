/*
 * Watches the Windows clipboard by putting a hidden control's window into the clipboard viewer
 * chain. Each time the content changes, it raises ClipboardChanged with the new clipboard data.
 * The constructor creates the window handle and joins the chain. WndProc receives the chain
 * messages, fires the event and forwards each message to the next viewer. Dispose takes the window
 * out of the chain on the control's own thread. The handle of the next viewer is the state shared
 * by registration, forwarding and removal.
 */
using System;

namespace ClipboardAssist
{
    using System.Runtime.InteropServices;
    using System.ComponentModel;
    using System.Windows.Forms;
    
    using TransformClipboard;

    [DefaultEvent("ClipboardChanged")]
    public class ClipboardMonitor : Control
    {
        /// <summary>
        /// Raised on the control's window thread with the clipboard's data object. Exceptions from
        /// handlers are caught in OnClipboardChanged, so the message is still forwarded afterwards.
        /// </summary>
        public event EventHandler<ClipboardChangedEventArgs> ClipboardChanged;

        // Clipboard window message constants
        private const int WM_DRAWCLIPBOARD = 0x308;
        private const int WM_CHANGECBCHAIN = 0x030D;

        /// <summary>
        /// Handle to the next window in the clipboard chain
        /// </summary>
        private IntPtr nextClipboardViewer;

        /// <summary>
        /// Returns the window that was first in the chain before this one, which this window must
        /// pass clipboard messages on to, or zero when there was none.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern int SetClipboardViewer(int hWndNewViewer);

        /// <summary>
        /// Takes hWndRemove out of the chain and tells the other viewers that hWndNewNext now
        /// follows it.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Default constructor
        /// </summary>
        public ClipboardMonitor() : this(clipboardChangedAction: null)
        {
        }

        /// <summary>
        /// A non-null action is added as an ordinary handler; with null the monitor starts with no
        /// handler, and handlers can still be added through the event.
        /// </summary>
        public ClipboardMonitor(Action<object, ClipboardChangedEventArgs> clipboardChangedAction)
        {
            Visible = false;

            // Reading Handle forces the hidden window to be created now, so registration happens
            // in the constructor without the control being shown or parented.
            nextClipboardViewer = (IntPtr)SetClipboardViewer((int)Handle);

            if (clipboardChangedAction != null)
            {
                ClipboardChanged += clipboardChangedAction.Invoke;
            }
        }        

        /// <summary>
        /// Overridden - Unregister this windows from the clipboard chain, then release the window
        /// and the control on the thread that owns them
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The chain is repaired before base.Dispose destroys the window; when called from
            // another thread, both steps are queued together to the owning thread so this order
            // holds there too.
            try {
                if (InvokeRequired)
                {
                    BeginInvoke(new MethodInvoker(() => {
                        ChangeClipboardChain(this.Handle, nextClipboardViewer);
                        base.Dispose(disposing);
                    }));
                }
                else
                {
                    ChangeClipboardChain(this.Handle, nextClipboardViewer);
                    base.Dispose(disposing);
                }
            }
            catch (Exception e)
            {
                // Reported only through the static alerter, so the error reaches no one unless
                // Alerter.StaticAlerter is set and has Debug subscribers.
                Toolkit.Alerter.DebugStatic(e.ToString());
            }
        }

        /// <summary>
        /// Overridden - This is the clipboard-related windows message pump
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
            case WM_DRAWCLIPBOARD:
                // Clipboard changed!
                OnClipboardChanged();
                // Each viewer must pass WM_DRAWCLIPBOARD on, or viewers that joined the chain
                // earlier stop hearing of changes.
                SendMessage(nextClipboardViewer, m.Msg, m.WParam, m.LParam);
                break;
            case WM_CHANGECBCHAIN:
                // WParam is the window leaving the chain and LParam the one after it. If the
                // leaving window is our direct successor we link past it: with the chain us→A→B
                // and A leaving, the chain becomes us→B. Otherwise the notice travels on down the
                // chain.
                if (m.WParam == nextClipboardViewer)
                {
                    nextClipboardViewer = m.LParam;
                }
                else
                {
                    SendMessage(nextClipboardViewer, m.Msg, m.WParam, m.LParam);
                }
                break;
            default:
                base.WndProc(ref m);
                break;
            }
        }

        /// <summary>
        /// Call the event handlers. Query and hand over the clipboard data. 
        /// </summary>
        private void OnClipboardChanged()
        {
            try
            {
                // The data object is read once per change and the same instance is handed to every
                // handler.
                IDataObject ido = Clipboard.GetDataObject();
                ClipboardChanged?.Invoke(this, new ClipboardChangedEventArgs(ido));
            }
            catch (Exception ex)
            {
                Tools.WriteErrorEventLogEntry(ex);
            }
        }        
    }

    public class ClipboardChangedEventArgs : EventArgs
    {
        public readonly IDataObject DataObject;
        public ClipboardChangedEventArgs(IDataObject dataObject)
        {
            DataObject = dataObject;
        }
    }

}
