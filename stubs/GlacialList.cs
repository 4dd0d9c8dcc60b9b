// Replacement for the third-party GlacialList control (GlacialComponents.Controls), which no
// registry serves: a ListView in Details view with only the members that SerialPortManagementForm
// sets and calls. Properties without a ListView counterpart are kept as plain values.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace GlacialComponents.Controls
{
	public enum ColumnSortState { None }
	public enum GLGridLines { None }
	public enum GLGridLineStyles { DotDash }
	public enum GLGridTypes { List }
	public enum GLHeaderStyles { Normal }

	public class GLColumn : ColumnHeader
	{
		public GlacialList Parent { get; set; }
		public bool CheckBoxes { get; set; }
		public ColumnSortState LastSortState { get; set; }
		public ArrayList ActiveControlItems { get; set; }

		public ContentAlignment TextAlignment { get; set; }
	}

	/// <summary>A row; each cell keeps its own colour.</summary>
	public class GLItem : ListViewItem
	{
		public GLItem(string text) : base(text)
		{
			UseItemStyleForSubItems = false;
		}
	}

	public class GlacialList : ListView
	{
		public class GLItemCollection : IEnumerable
		{
			private GlacialList owner;

			internal GLItemCollection(GlacialList owner)
			{
				this.owner = owner;
			}

			/// <summary>Adds a row holding one cell per column.</summary>
			public GLItem Add(string text)
			{
				GLItem item = new GLItem(text);
				for (int i = 1; i < owner.Columns.Count; i++)
					item.SubItems.Add("");
				owner.BaseItems.Add(item);
				return item;
			}

			public void Clear()
			{
				owner.BaseItems.Clear();
			}

			public int Count
			{
				get { return owner.BaseItems.Count; }
			}

			public IEnumerator GetEnumerator()
			{
				return owner.BaseItems.GetEnumerator();
			}
		}

		private class ColumnComparer : IComparer
		{
			private int column;

			internal ColumnComparer(int column)
			{
				this.column = column;
			}

			public int Compare(object x, object y)
			{
				return string.Compare(((ListViewItem)x).SubItems[column].Text, ((ListViewItem)y).SubItems[column].Text, StringComparison.CurrentCulture);
			}
		}

		private GLItemCollection items;
		private int sortIndex;
		private bool sorting;

		public GlacialList()
		{
			items = new GLItemCollection(this);
			View = View.Details;
			HideSelection = false;
			MultiSelect = false;
			FullRowSelect = true;
		}

		public new GLItemCollection Items
		{
			get { return items; }
		}

		private ListViewItemCollection BaseItems
		{
			get { return base.Items; }
		}

		public bool AllowColumnResize { get; set; }
		public Color AlternateBackground { get; set; }
		public bool AlternatingColors { get; set; }
		public bool AutoHeight { get; set; }
		public new GLItem FocusedItem { get; set; }
		public Color GridColor { get; set; }
		public new GLGridLines GridLines { get; set; }
		public GLGridLineStyles GridLineStyle { get; set; }
		public GLGridTypes GridTypes { get; set; }
		public int HeaderHeight { get; set; }
		public new GLHeaderStyles HeaderStyle { get; set; }
		public bool HeaderWordWrap { get; set; }
		public int HotColumnIndex { get; set; }
		public bool HotColumnTracking { get; set; }
		public int HotItemIndex { get; set; }
		public bool HotItemTracking { get; set; }
		public Color HotTrackingColor { get; set; }
		public ImageList ImageList { get; set; }
		public int ItemHeight { get; set; }
		public bool ItemWordWrap { get; set; }
		public int MaxHeight { get; set; }
		public bool Selectable { get; set; }
		public Color SelectedTextColor { get; set; }
		public Color SelectionColor { get; set; }
		public bool ShowFocusRect { get; set; }
		public Color SuperFlatHeaderColor { get; set; }

		public bool AllowMultiselect
		{
			get { return MultiSelect; }
			set { MultiSelect = value; }
		}

		public bool HeaderVisible
		{
			get { return base.HeaderStyle != ColumnHeaderStyle.None; }
			set { base.HeaderStyle = value ? ColumnHeaderStyle.Nonclickable : ColumnHeaderStyle.None; }
		}

		public bool ShowBorder
		{
			get { return BorderStyle != BorderStyle.None; }
			set { BorderStyle = value ? BorderStyle.FixedSingle : BorderStyle.None; }
		}

		/// <summary>The column that Sorting sorts the rows by.</summary>
		public int SortIndex
		{
			get { return sortIndex; }
			set { sortIndex = value; UpdateSorter(); }
		}

		public new bool Sorting
		{
			get { return sorting; }
			set { sorting = value; UpdateSorter(); }
		}

		private void UpdateSorter()
		{
			ListViewItemSorter = sorting ? new ColumnComparer(sortIndex) : null;
		}
	}
}
