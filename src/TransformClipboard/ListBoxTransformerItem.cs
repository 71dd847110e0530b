/*
 * Wraps a text transformer as a list-box row. It derives the row's kind from an explicit override,
 * or else from whether the transformer is a separator and whether it has a name. It tracks
 * selection with a shared, ever-increasing order number, and shows or hides the row by a text
 * filter while selection keeps it shown. Changes raise property notifications and a selection
 * event, and static helpers recover the item from a UI element's data context.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Toolkit;

namespace TransformClipboard
{
	/// <summary>
	/// Wrapper / ViewModel for <see cref="TextTransformerBase"/> to record selection state.
	/// </summary>
	public class ListBoxTransformerItem : NotifyBase
	{
		public TextTransformerBase Transformer { get; private set; }

		/// <summary>
		/// Shared by every item: each newly selected item takes the next number, so selecting A
		/// then B gives A 1 and B 2. Deselecting resets only that item's order to 0; the counter
		/// itself never goes down.
		/// </summary>
		private static volatile int CURRENT_SELECT_ORDER = 0;

		public int SelectOrder { get; private set; }

		private readonly bool IsListSeperatorTransformer;

		private readonly ListBoxItemType ListBoxItemTypeOverRide;

		/// <summary>
		/// The members are distinct bits, but ItemType yields one value at a time and every check
		/// compares with ==.
		/// </summary>
		[Flags]
		public enum ListBoxItemType
		{
			NOT_SET = 0,
			TRANSFORMER = 0x1,
			SECTION_HEAD = 0x10,
			HORIZONTAL_LINE = 0x100,
			INVISIBLE_TRANSFORMER = 0x1000
		}

		public ListBoxTransformerItem(TextTransformerBase trans) : this (trans, ListBoxItemType.NOT_SET)
		{

		}

		public ListBoxTransformerItem(TextTransformerBase trans, ListBoxItemType explicitType)
		{
			Transformer = trans;
			ListBoxItemTypeOverRide = explicitType;
			// Exact type comparison, so a subclass of ListSeperatorTransformer is not treated as a
			// separator.
			IsListSeperatorTransformer = Transformer.GetType() == typeof(ListSeperatorTransformer);
		}

		private bool HasDisplayName
		{
			get
			{
				if (Transformer == null)
				{
					return false;
				}

				return !String.IsNullOrWhiteSpace(Transformer.Name);
			}
		}

		private bool _IsSelected = false;
		public bool IsSelected
		{
			get { return _IsSelected; }
			set
			{
				if (_IsSelected != value)
				{
					var origValue = _IsSelected;
					_IsSelected = value;

					// Re-selecting an item gives it a fresh, higher number rather than its old
					// one.
					SelectOrder = value ? ++CURRENT_SELECT_ORDER : 0;

					// Selection keeps a filtered row shown, so its visibility changes with it.
					OnPropertyChanged("IsSelected", nameof(IsVisible), nameof(IsTransformerVisible));
					OnSelectChange?.Invoke(this, new PropertyStateChangeEventArgs<bool>(nameof(IsSelected), value, origValue));
				}
			}
		}

		/// <summary>
		/// The items whether or not it's a favorite
		/// </summary>
		public bool IsFavorite
		{
			get
			{
				if (Transformer == null)
				{
					return false;
				}

				return Transformer.GroupCode == GroupSortOrder.FAVORITES_GROUP.Code;
			}
		}

		private bool _IsVisible = true;
		public bool IsVisible
		{
			// A selected row stays visible even when the filter hid it. INVISIBLE_TRANSFORMER can
			// only come from the explicit override, and it hides the row regardless.
			get { return (_IsVisible || _IsSelected) && ItemType != ListBoxItemType.INVISIBLE_TRANSFORMER; }
			set
			{
				if (_IsVisible != value)
				{
					_IsVisible = value;
					OnPropertyChanged(nameof(IsVisible), nameof(IsHeaderVisible), nameof(IsTransformerVisible), nameof(IsHeaderOrHorizontalLineVisible), nameof(HeaderForeColor));
				}
			}
		}

		public bool IsHeaderVisible
		{
			// Headers and lines go by the filter flag alone; selection does not keep them shown.
			get { return _IsVisible && ItemType == ListBoxItemType.SECTION_HEAD; }
		}

		public bool IsHeaderOrHorizontalLineVisible
		{
			get { return _IsVisible && (ItemType == ListBoxItemType.HORIZONTAL_LINE || ItemType == ListBoxItemType.SECTION_HEAD); }
		}

		public bool IsTransformerVisible
		{
			get { return (_IsSelected || _IsVisible) && ItemType == ListBoxItemType.TRANSFORMER; }
		}

		/// <summary>
		/// Every space-separated word of the filter must occur in the lowercased name. For example,
		/// "up case" matches "Upper Case" because "upper case" contains both "up" and "case". A
		/// blank filter or a nameless item makes the row visible.
		/// </summary>
		public void SetVisibiltiyByFilter(string filter)
		{
			if (string.IsNullOrWhiteSpace(filter) || !HasDisplayName)
			{
				IsVisible = true;
				return;
			}

			var tn = Transformer.Name.ToLower();
			IsVisible = filter.ToLower().Split(' ').Where(s => !String.IsNullOrWhiteSpace(s)).ToList().TrueForAll(s => tn.Contains(s));
		}

		/// <summary>
		/// Precedence: explicit override, then a null transformer (NOT_SET). A separator is a
		/// SECTION_HEAD if named and a HORIZONTAL_LINE if not. Any other named transformer is
		/// TRANSFORMER, and an unnamed one is NOT_SET.
		/// </summary>
		public ListBoxItemType ItemType
		{
			get
			{
				if (ListBoxItemTypeOverRide != ListBoxItemType.NOT_SET)
				{
					return ListBoxItemTypeOverRide;
				}

				if (Transformer == null)
				{
					return ListBoxItemType.NOT_SET;
				}

				if (IsListSeperatorTransformer)
				{
					if (HasDisplayName)
					{
						return ListBoxItemType.SECTION_HEAD;
					}

					return ListBoxItemType.HORIZONTAL_LINE;
				}

				if (HasDisplayName)
				{
					return ListBoxItemType.TRANSFORMER;
				}

				return ListBoxItemType.NOT_SET;
			}
		}

		public Brush HeaderForeColor
		{
			get
			{
				// A new brush is built on each read from the transformer group's color.
				return new SolidColorBrush(Transformer.Group.ForeColor);
			}
		}

		public Brush HRColor
		{
			get
			{
				// Plain horizontal lines get DodgerBlue; every other kind gets light gray.
				return ItemType == ListBoxItemType.HORIZONTAL_LINE ?
					new SolidColorBrush(Colors.DodgerBlue) :
					new SolidColorBrush(Colors.LightGray);
			}
		}

		public override string ToString()
		{
			if (Transformer == null)
			{
				return String.Empty;
			}

			return Transformer.Name;
		}

		public event EventHandler<PropertyStateChangeEventArgs<bool>> OnSelectChange;

		/// <summary>
		/// Common code to get a transformer out of the context object and clobber it if necessary
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static ListBoxTransformerItem GetListBoxTransformerItemFromUI(object obj, bool requireTransformer)
		{
			// Returns null when the element is not a FrameworkElement, when its DataContext is not
			// a list item, or when a transformer is required but absent.
			if (obj == null || !(obj is FrameworkElement))
			{
				return null;
			}

			var fe = obj as FrameworkElement;

			var item = fe.DataContext as ListBoxTransformerItem;

			if (item == null)
			{
				return null;
			}

			if (requireTransformer && item.Transformer == null)
			{
				return null;
			}

			return item;
		}

		public static TextTransformerBase GetTransformerFromUI(FrameworkElement obj)
		{
			// Passes true, so items without a transformer yield null.
			var item = GetListBoxTransformerItemFromUI(obj, true);

			return item?.Transformer;
		}
	}
}
