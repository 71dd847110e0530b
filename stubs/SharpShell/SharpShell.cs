// Stand-in for the SharpShell library, which the package registry does not serve. It holds only
// the members that PowerCopyShellMenu uses so the program builds; its host, Windows Explorer, is
// not rebuilt, so nothing here registers or shows a shell menu. The real SharpShell replaces it.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SharpShell.Attributes
{
	public enum AssociationType
	{
		ClassOfExtension,
		DirectoryBackground
	}

	/// <summary>
	/// Names the file classes whose context menu the extension joins.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class COMServerAssociationAttribute : Attribute
	{
		public COMServerAssociationAttribute(AssociationType associationType, params string[] associations)
		{
		}
	}
}

namespace SharpShell.SharpContextMenu
{
	/// <summary>
	/// Base of a context menu extension: the host sets the selected paths, asks CanShowMenu, then
	/// shows what CreateMenu builds.
	/// </summary>
	public abstract class SharpContextMenu
	{
		public IEnumerable<string> SelectedItemPaths { get; set; }

		protected abstract bool CanShowMenu();

		protected abstract ContextMenuStrip CreateMenu();
	}
}
