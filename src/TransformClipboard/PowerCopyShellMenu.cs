/*
 * Adds a "Transform Clipboard" submenu to the Explorer context menu; it lists the favorite
 * transformers MainWindowVM returns when asked with 8, and applies one to the clipboard when
 * clicked. CanShowMenu decides visibility from the selected paths, and CreateMenu builds the
 * submenu through GetRootMenu. AddMenuItem wires each item so that an exception in its action goes
 * to the event log rather than into the shell.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace TransformClipboard
{
	using SharpShell.Attributes;
	using SharpShell.SharpContextMenu;
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Shell context menu extension, implemented with SharpShell, that adds
	/// the favorite transformers as command items to the context menu.
	/// </summary>
	[ComVisible(true)]
	[COMServerAssociation(AssociationType.ClassOfExtension, ".exe", ".lnk")]
	[COMServerAssociation(AssociationType.DirectoryBackground)]
	public class PowerCopyShellMenu : SharpContextMenu
	{
		protected override bool CanShowMenu()
		{
			var result = false;

			if(this.SelectedItemPaths == null || this.SelectedItemPaths.Count() == 0)
			{
				// right-clicked on the desktop or a .exe
				result = true;
			}
			else
			{
				// The menu appears when any selected file name, upper-cased without extension,
				// contains both TRANS and CLIP or starts with TC, e.g. TransformClipboard.exe or
				// tc.lnk.
				result = this.SelectedItemPaths.Any(s =>
				{
					var clean = System.IO.Path.GetFileNameWithoutExtension(s).ToUpper().Trim();
					return (clean.Contains("TRANS") && clean.Contains("CLIP")) || clean.StartsWith("TC");
				});
			}
			
			return result;			
		}

		/// <summary>
		/// Returns null when creating or adding the item threw; the error is logged.
		/// </summary>
		private ToolStripMenuItem AddMenuItem(ref ToolStripMenuItem menu, string name, string toolTip, Action eh)
		{
			ToolStripMenuItem menuItem = null;
			try
			{
				menuItem = new ToolStripMenuItem(name, null);
				menuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
				if (!string.IsNullOrEmpty(toolTip))
				{
					menuItem.AutoToolTip = false;
					menuItem.ToolTipText = toolTip;
				}
				if (eh != null)
				{
					menuItem.Click += (o, e) =>
					{
						try
						{
							eh.Invoke();
						}
						catch (Exception ex)
						{
							Tools.WriteErrorEventLogEntry(ex);
						}
					};
				}
				menu.DropDownItems.Add(menuItem);
			}
			catch (Exception ex)
			{
				Tools.WriteErrorEventLogEntry(ex);
			}
			return menuItem;
		}

		private ToolStripMenuItem GetRootMenu()
		{
			var rootMenu = new ToolStripMenuItem("Transform Clipboard");
			rootMenu.ToolTipText = "Apply actions to your clipboard contents.";

			if(Tools.AppSmallIcon != null)
			{
				rootMenu.Image = Tools.AppSmallIcon.ToBitmap();
			}

			// One view model serves all items; a click applies the chosen transformer by its hash,
			// passing null as the first argument.
			var VM = new MainWindowVM(debugMode: false);
			foreach (var tt in VM.FavoriateTransformers(8))
			{
				this.AddMenuItem(ref rootMenu, tt.DisplayName, tt.HelpText, () =>
				{
					VM.ApplyByHash(null, new string[] { tt.Hash });
				});
			}
			return rootMenu;
		}

		protected override ContextMenuStrip CreateMenu()
		{
			// An empty strip is returned when building the submenu throws, so the shell still gets
			// a menu object.
			var list = new ContextMenuStrip();
			try
			{
				var rootMenu = GetRootMenu();
				if(rootMenu != null)
				{
					list.Items.Add(rootMenu);
				}
			}
			catch(Exception ex)
			{
				Tools.WriteErrorEventLogEntry(ex);
			}

			return list;
		}
	}
}
