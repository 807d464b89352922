// Stand-in for Android.Widget: the widgets keep their state and raise their events; no pixels are drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation { Horizontal = 0, Vertical = 1 }

	public class FrameLayout : ViewGroup
	{
		public FrameLayout (Context context) : base (context) { }
		public FrameLayout (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams (int width, int height) : base (width, height) { }
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout (Context context) : base (context) { }
		public LinearLayout (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }
		public Orientation Orientation { get; set; }
		public float WeightSum { get; set; }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams (int width, int height) : base (width, height) { }
			public LayoutParams (int width, int height, float weight) : base (width, height) { Weight = weight; }
			public float Weight { get; set; }
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout (Context context) : base (context) { }
		public RelativeLayout (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams (int width, int height) : base (width, height) { }
		}
	}

	public class TextView : View
	{
		string _text = "";
		public TextView (Context context) : base (context) { }
		public TextView (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }

		public event EventHandler<Text.TextChangedEventArgs> TextChanged;

		public string Text
		{
			get => _text;
			set {
				_text = value ?? "";
				TextChanged?.Invoke (this, new Text.TextChangedEventArgs (_text));
			}
		}
		public string Hint { get; set; }
		public Views.GravityFlags Gravity { get; set; }
		public Graphics.Typeface Typeface { get; set; }
		public float TextSize { get; set; }
		public Graphics.Color TextColor { get; private set; }
		public void SetTextColor (Graphics.Color color) => TextColor = color;
		/// <summary>
		/// The style argument is ignored; Android applies it to the face, for example bold or
		/// italic.
		/// </summary>
		public void SetTypeface (Graphics.Typeface tf, Graphics.TypefaceStyle style) => Typeface = tf;
		/// <summary>
		/// The unit is ignored and the number kept as it is; Android converts it by unit, for
		/// example from sp or dp to pixels.
		/// </summary>
		public void SetTextSize (Util.ComplexUnitType unit, float size) => TextSize = size;
		public int MaxLines { get; private set; }
		public void SetMaxLines (int maxlines) => MaxLines = maxlines;
	}

	public class Button : TextView
	{
		public Button (Context context) : base (context) { }
		public Button (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }
	}

	public class EditText : TextView
	{
		public EditText (Context context) : base (context) { }
		public EditText (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }
		public Views.InputMethods.ImeAction ImeOptions { get; set; }
	}

	/// <summary>A switch: a tap turns it over; its text is TextOn or TextOff.</summary>
	public class ToggleButton : Button
	{
		bool _checked;
		public ToggleButton (Context context) : base (context) { Click += (s, e) => Checked = !Checked; }
		/// <summary>
		/// The attributes are ignored; Android reads them from the layout, for example the on and
		/// off texts.
		/// </summary>
		public ToggleButton (Context context, Util.IAttributeSet attrs) : this (context) { }
		public string TextOn { get; set; }
		public string TextOff { get; set; }
		public bool Checked
		{
			get => _checked;
			set {
				_checked = value;
				Text = (value ? TextOn : TextOff) ?? "";
			}
		}
	}

	public class DatePicker : FrameLayout
	{
		public DatePicker (Context context) : base (context) { }
		public DatePicker (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }
		public DateTime DateTime { get; set; } = DateTime.Today;
	}

	public class ImageView : View
	{
		public ImageView (Context context) : base (context) { }
		public ImageView (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }
		public Graphics.Drawables.Drawable Drawable { get; private set; }
		public void SetImageDrawable (Graphics.Drawables.Drawable drawable) => Drawable = drawable;
		public void SetImageResource (int resId) => Drawable = Context.Resources.GetDrawable (resId);
		public ScaleType CurrentScaleType { get; private set; }
		public void SetScaleType (ScaleType scaleType) => CurrentScaleType = scaleType;

		public enum ScaleType { Center, CenterCrop, CenterInside, FitCenter, FitXy, Matrix }
	}

	public class ImageButton : ImageView
	{
		public ImageButton (Context context) : base (context) { }
		public ImageButton (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }
	}

	public interface IAdapter
	{
		int Count { get; }
		View GetView (int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter { }

	public interface ISectionIndexer
	{
		Java.Lang.Object[] GetSections ();
		int GetPositionForSection (int section);
		int GetSectionForPosition (int position);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		public event EventHandler DataSetChanged;
		public abstract int Count { get; }
		public virtual int ViewTypeCount => 1;
		public virtual int GetItemViewType (int position) => 0;
		public abstract long GetItemId (int position);
		public virtual Java.Lang.Object GetItem (int position) => null;
		public abstract View GetView (int position, View convertView, ViewGroup parent);
		public void NotifyDataSetChanged () => DataSetChanged?.Invoke (this, EventArgs.Empty);
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this [int position] { get; }
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView (Context context) : base (context) { }
		protected AdapterView (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }

		public IOnItemSelectedListener OnItemSelectedListener { get; set; }
		public IOnItemClickListener OnItemClickListener { get; set; }
		public event EventHandler<ItemClickEventArgs> ItemClick;

		public interface IOnItemSelectedListener
		{
			void OnItemSelected (AdapterView parent, View view, int position, long id);
			void OnNothingSelected (AdapterView parent);
		}

		public interface IOnItemClickListener
		{
			void OnItemClick (AdapterView parent, View view, int position, long id);
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs (AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		/// <summary>A tap on row N: a view in the row that takes clicks gets it, else the list.</summary>
		public void PerformItemClick (int position)
		{
			var row = GetChildAt (position);
			var target = row.ClickTarget ();
			if (target != null) {
				target.Tap ();
				return;
			}
			// Both the id and the position get the row index; Android passes the adapter's
			// GetItemId for that row as the id.
			ItemClick?.Invoke (this, new ItemClickEventArgs (this, row, position, position));
			OnItemClickListener?.OnItemClick (this, row, position, position);
		}
	}

	public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
	{
		protected AdapterView (Context context) : base (context) { }
		protected AdapterView (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }

		T _adapter;

		/// <summary>The rows are the list's children, built through the adapter's GetView, again when its data change.</summary>
		public virtual T Adapter
		{
			get => _adapter;
			set {
				if (_adapter is BaseAdapter old)
					old.DataSetChanged -= rebuild;
				_adapter = value;
				if (_adapter is BaseAdapter b)
					b.DataSetChanged += rebuild;
				rebuild (this, EventArgs.Empty);
			}
		}

		void rebuild (object sender, EventArgs e)
		{
			RemoveAllViews ();
			for (int i = 0; _adapter != null && i < _adapter.Count; i++) {
				// Every row is built at once with no view to reuse; Android builds only the rows
				// on screen and passes recycled rows as convertView.
				var row = _adapter.GetView (i, null, this);
				if (row.Parent != null)
					((ViewGroup)row.Parent).RemoveView (row);
				AddView (row);
			}
		}
	}

	public class ListView : AdapterView<IListAdapter>
	{
		public ListView (Context context) : base (context) { }
		public ListView (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }
		public Graphics.Drawables.Drawable Divider { get; set; }
		public int DividerHeight { get; set; }
		/// <summary>Every row is on screen.</summary>
		public int FirstVisiblePosition => 0;
		public int LastVisiblePosition => (Adapter?.Count ?? 0) - 1;
	}

	public class GridView : AdapterView<IListAdapter>
	{
		public GridView (Context context) : base (context) { }
		public GridView (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }
		public int NumColumns { get; set; } = 1;
		/// <summary>
		/// The spacing is ignored here, as is the vertical spacing below; Android leaves that gap
		/// between the cells.
		/// </summary>
		public void SetHorizontalSpacing (int spacing) { }
		public void SetVerticalSpacing (int spacing) { }
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView (Context context) : base (context) { }
		public ScrollView (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }
	}

	public class HorizontalScrollView : FrameLayout
	{
		public HorizontalScrollView (Context context) : base (context) { }
		public HorizontalScrollView (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }
		public int ScrollX { get; private set; }
		/// <summary>
		/// The y is dropped and x is stored unclamped; Android limits the scroll to the width the
		/// content can scroll.
		/// </summary>
		public void ScrollTo (int x, int y) => ScrollX = x;
	}

	public class ProgressBar : View
	{
		public ProgressBar (Context context) : base (context) { }
		public ProgressBar (Context context, Util.IAttributeSet attrs) : base (context, attrs) { }
	}
}

namespace Android.Text
{
	/// <summary>
	/// Carries only the new text; Xamarin.Android's arguments also give the start of the change and
	/// the counts of characters before and after.
	/// </summary>
	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs (string text) { Text = text; }
		public string Text { get; }
	}
}
