/*
 * A ViewPager whose horizontal pages come from a MultipageViewSource, each hosted in a VPage frame
 * that holds the cell returned by Source.GetPageAt. Bind discards existing pages, reads the page
 * count and installs a HorizontalAdapter, which also listens for page changes and raises
 * PageChanged once scrolling settles on a new position. Page frames live in a dictionary from
 * VPage to page index and are recycled for distant pages rather than destroyed. In overscroll mode
 * the adapter adds a wrap page at each end so paging loops, and CurrentPage and FocusPage
 * translate between page indexes and adapter positions.
 */
using System;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Util;
using Java.Lang;
using Android.Runtime;
using Android.Support.V4.View;
using System.Collections.Generic;
using System.Linq;
using Components.Droid.Controls;
using System.Drawing;

namespace Components.Droid.Controls
{
	public abstract class MultipageViewSource
	{
		public abstract int GetHPages ();
		public abstract int GetVPages (int hpage);
		public abstract MultipageCellView GetPageAt (MultipageView mpv,int hpage, int index, MultipageCellView convertView, ViewGroup parent);
		public abstract Java.Lang.Object GetItem(int hpage,int position); 
		public abstract long GetItemId (int hpage,int position);
	}

	public class MultipageCellView : Android.Widget.FrameLayout
	{
		public MultipageCellView (Android.Content.Context ctx):base(ctx){
		}
	}
		

	/// <summary>
	/// Uisng ViewPager derived to do two direction scrolling
	/// Dynamic page allocation for better memory usage
	/// SLIDESHOW
	/// </summary>
	public class MultipageView:Android.Support.V4.View.ViewPager
	{
		public event EventHandler PageChanged;

		protected void notifyPageChanged(){
			if (PageChanged != null) {
				PageChanged (this, new EventArgs ());
			}
		}

		/// <summary>
		/// This will unbind event from View and remove all the stuffs
		/// The View is restarted and not being used anymore
		/// Do not use the visual component in this View anymore
		/// </summary>
		public void Unbind(){
			Source = null;
			_pages.Keys.ToList ().ForEach (p => {
				(p.Parent as ViewGroup).RemoveView(p);
				(p as Java.Lang.Object).Dispose();
			});
			_pages.Clear ();
		}


		#region --- public input / output & relative methods ---
		public MultipageView (Android.Content.Context ctx):base(ctx){
			initialize ();
		}

		public float CurrentPageVerticalScroll{
			get{ float ycurrent = 0.0f;
				var v = CurrentPageView;
				if (v != null) {
					ycurrent = CurrentPageView.Top;
				}
				return ycurrent;
			}
		}

		public Android.Views.View CurrentPageView{
			get {
				// The frame whose stored index is the current page, or null if no frame holds it.
				return _pages.Where (kv => {
					return kv.Value == CurrentPage;
				}).Select(kv=>kv.Key).FirstOrDefault();
			}
		}

		/// <summary>
		/// Enable/Disable vertical Bound effects
		/// </summary>
		/// <value><c>true</c> if vertical bounce; otherwise, <c>false</c>.</value>
		public bool VerticalBounce{
			get;
			set;
		}
			
		public override string ToString ()
		{
			return string.Format ("[MultipageView: PageSize={5}, PageCount={6}, CurrentPage={7}]", CurrentPageVerticalScroll, CurrentPageView, VerticalBounce, Source,Bound,PageSize,PageCount,CurrentPage);
		}


		MultipageViewScroller _customScroller;
		public MultipageViewScroller CustomScroller {
			get {
				return _customScroller;
			}
			set {
				// Writes the ViewPager's private mScroller field through JNI so the pager animates
				// with this Scroller.
				IntPtr cl = JNIEnv.FindClass ("android/support/v4/view/ViewPager");
				IntPtr fd = JNIEnv.GetFieldID (cl, "mScroller", "Landroid/widget/Scroller;");
				JNIEnv.DeleteGlobalRef (cl);

				if (value != null) {
					JNIEnv.SetField (Handle, fd, value.Handle);
				} else {
					// Set back normal scroller, which the inner call stores
					CustomScroller = new MultipageViewScroller (this);
					return;
				}

				_customScroller = value;
			}
		}

		protected void initialize(){
			CustomScroller = new MultipageViewScroller (this);
		}

		public MultipageViewSource Source {
			get;
			set;
		}
		protected void clean(){
			_pages.Keys.ToList ().ForEach (v => {
				if(v.Parent is ViewGroup){
					(v.Parent as ViewGroup).RemoveView(v);
				}
				(v as Java.Lang.Object).Dispose();
			});			
			_pages.Clear ();
		}

		bool _bound = false;
		public bool Bound {
			get {
				return _bound && Source != null;
			}
		}

		public void Bind(int pagetoshow = 0){
			// clean disposes every existing page frame, so views from an earlier Source are not
			// reused for the new one.
			clean ();
			PageCount = 0;
			if (Source != null) {
				_bound = true;
				PageCount = Source.GetHPages ();
				// A new adapter starts with overscroll off, so Overscroll must be set after Bind.
				Adapter = new HorizontalAdapter (this);
				FocusPage (pagetoshow, false);
			}
		}

		public bool TouchedOnce;

		public class MultipageViewScroller:Android.Widget.Scroller{
			public MultipageViewScroller (MultipageView mpv) : base(mpv.Context){
				MPV = mpv;
			}

			public MultipageViewScroller (MultipageView mpv,Android.Views.Animations.IInterpolator interpolator) : base(mpv.Context, interpolator){
				MPV = mpv;
			}

			public MultipageViewScroller (MultipageView mpv,Android.Views.Animations.IInterpolator interpolator, bool flywheel) : base(mpv.Context, interpolator, flywheel){
				MPV = mpv;
			}

			protected MultipageView MPV {
				get;
				private set;
			}

			public override void StartScroll (int startX, int startY, int dx, int dy, int duration){
				base.StartScroll (startX, startY, dx, dy, duration);
			}
		}
		#endregion

		#region --- Vertical Adapter & VPage ---
		/// <summary>
		/// Forwards each call to the Source for the horizontal page set in PageIndex.
		/// </summary>
		class VPageAdapter : Android.Widget.BaseAdapter
		{
			public VPageAdapter (MultipageView mpv){
				MPV = mpv;
			}
			protected MultipageView MPV{
				get;set;
			}
			public int PageIndex{
				get;set;
			}

			public override Java.Lang.Object GetItem (int position)
			{
				return MPV.Source.GetItem (PageIndex, position);
			}
			public override long GetItemId (int position)
			{
				return MPV.Source.GetItemId (PageIndex, position);
			}
			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				return MPV.Source.GetPageAt(MPV,PageIndex, position, convertView as MultipageCellView, parent);
			}
			public override int Count {
				get {
					return MPV.Source.GetVPages (PageIndex);
				}
			}
		}
		class VPage : Android.Widget.FrameLayout{
			public VPage (Context ctx):base(ctx){
			}

			/// <summary>
			/// A touch on a page records the touch and puts back the default scroller, dropping any
			/// custom one such as a slideshow scroller.
			/// </summary>
			public override bool OnTouchEvent (MotionEvent e)
			{
				(Parent as MultipageView).TouchedOnce = true;
				(Parent as MultipageView).CustomScroller = null;
				return base.OnTouchEvent (e);
			}
		}
		#endregion

		#region --- Horizontal Adapter ---
		class HorizontalAdapter:Android.Support.V4.View.PagerAdapter, ViewPager.IOnPageChangeListener{
			const int SCROLL_STATE_IDLE = 0;

			int _lastSet;
			int _lastNotify = -1;
			bool _overscroll;

			public HorizontalAdapter(MultipageView mpv)
			{
				MPV = mpv;
				mpv.SetOnPageChangeListener (this);
			}

			/// <summary>
			/// With overscroll and 3 pages, Count is 5: settling on wrap position 0 jumps to
			/// position 3 (last page) and position 4 jumps to 1 (first page), both without
			/// animation.
			/// </summary>
			public void FixScrollPos(int position){
				if (Overscroll) {
					int pageCount = this.Count;

					if (position == 0) {
						MPV.SetCurrentItem (pageCount - 2, false);
					} else if (position == pageCount - 1) {
						MPV.SetCurrentItem (1, false);
					}
				}
			}

			#region IOnPageChangeListener implementation

			public void OnPageScrollStateChanged (int p0)
			{
				// Runs when scrolling settles: a wrap position is fixed first, then PageChanged is
				// raised only if the settled position differs from the last one notified.
				if (p0 == SCROLL_STATE_IDLE) {
					FixScrollPos (_lastSet);
					if (_lastNotify != _lastSet) {
						_lastNotify = _lastSet;
						MPV.notifyPageChanged ();
					}
				}
			}
			public void OnPageScrolled (int p0, float p1, int p2){}
			public void OnPageSelected (int p0){
				_lastSet = p0;
			}

			#endregion

			public MultipageView MPV{
				get;
				protected set;
			}
			public bool Overscroll{
				get {
					return _overscroll;
				}
				set {
					if (value != _overscroll) {
						// Read before switching, since CurrentPage's mapping from CurrentItem
						// depends on the mode; the same page is then refocused under the new
						// offset.
						var currentPage = MPV.CurrentPage;
						_overscroll = value;
						NotifyDataSetChanged ();
						MPV.FocusPage (currentPage, false);
					}
				}
			}

			public override bool IsViewFromObject (View p0, Java.Lang.Object p1){
				VPage p = p0 as VPage;
				// A frame matches the key when its stored index equals the page index of the key's
				// position.
				return p != null && 
					MPV._pages[p] == getIndexByPosition(((p1 as Java.Lang.Integer).IntValue()));
			}

			public override int Count {
				get {
					if (Overscroll) {
						return MPV.PageCount + 2;
					} 
					return MPV.PageCount;
				}
			}

			int getIndexByPosition (int position){
				// With overscroll and 3 pages, positions 0 to 4 map to pages 2, 0, 1, 2, 0.
				int index = position;
				if (Overscroll) {
					if (index == 0) {
						index = MPV.PageCount - 1;
					} else if (index == MPV.PageCount + 1) {
						index = 0;
					} else {
						index = position - 1;
					}
				}
				return index;
			}

			public override Java.Lang.Object InstantiateItem (ViewGroup p0, int p1){
				// The frame may still sit in the pager from an earlier position, because
				// DestroyItem leaves it attached; it is detached before being added again.
				VPage vpage = MPV.getVPageForIndex (getIndexByPosition(p1));
				if (vpage.Parent != null) {
					(vpage.Parent as ViewGroup).RemoveView (vpage);
				}
				p0.AddView (vpage, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,ViewGroup.LayoutParams.MatchParent));
				return new Integer(p1);
			}
			/// <summary>
			/// Empty: frames stay in the pager and in the page dictionary, to be recycled by
			/// getVPageForIndex.
			/// </summary>
			public override void DestroyItem (ViewGroup container, int p1, Java.Lang.Object obj){
			}
		}
		Dictionary<VPage,int> _pages = new Dictionary<VPage,int>();

		public System.Drawing.Size PageSize {
			get{
				return new System.Drawing.Size (Width, Height);
			}
		}

		VPage getVPageForIndex (int index)
		{
			// Returns the frame already showing index; otherwise recycles one whose index lies
			// outside CurrentPage±3 (wrapped by PageCount), or creates a new frame.
			var gp = _pages.Where (kv => {
				return kv.Value == index;
			}).Select(kv=>kv.Key).FirstOrDefault();
			bool createNew = gp == null;
			if (gp == null) {
				// PageCount 10, CurrentPage 1: protected indexes are 4, 3, 2, 1, 0, 9, 8, so only
				// frames showing 5, 6 or 7 can be recycled.
				int[] untochables = new int[]{ CurrentPage + 3,CurrentPage + 2, CurrentPage+1, CurrentPage, CurrentPage - 1, CurrentPage-2, CurrentPage-3 };
				for (int i = 0; i < untochables.Length; i++) {
					if(untochables[i]<0){
						untochables[i] = PageCount + untochables[i];
					}
					if(untochables[i]>=PageCount){
						untochables[i] = untochables[i] - PageCount;
					}
				}
				gp = _pages.Where (kv => {
					return !untochables.Contains(kv.Value);
				}).Select(kv=>kv.Key).FirstOrDefault();
			}
			if (gp == null) {
				gp = new VPage (Context);
			}
			// True for recycled and new frames alike: the frame is retagged and refilled, and its
			// old cell is handed to GetPageAt as convertView.
			if (createNew) {
				_pages [gp] = index;

				MultipageCellView convertView = null;
				if (gp.ChildCount > 0) {
					convertView = gp.GetChildAt(0) as MultipageCellView;
				}
				gp.RemoveAllViews ();

				var item = Source.GetPageAt (this, index, 0, convertView, gp);
				gp.AddView (item);
			}
			return gp;
		}



		public int PageCount { get; protected set; }

		public int CurrentPage {
			get{
				// In overscroll mode position 0 is the wrap page before the first, so it maps to
				// the last page.
				int current = CurrentItem;
				if (Overscroll) {
					current--;
					if (current < 0) {
						current = PageCount - 1;
					}
				}
				return current;
			}
		}

		public void FocusPage(int ipage,bool animated){
			// Out-of-range indexes and the current page are ignored; with overscroll, page i sits
			// at adapter position i + 1.
			if (ipage >= 0 && ipage < PageCount) {
				if (ipage != CurrentPage) {
					if (Overscroll) {
						SetCurrentItem (ipage + 1, animated);
					} else {
						SetCurrentItem (ipage, animated);
					}
				}
			}
		}

		public bool Overscroll{
			get {
				// Without an adapter, before Bind, reads give false and writes are dropped.
				return Adapter != null && (Adapter as HorizontalAdapter).Overscroll;
			}
			set {
				if (Adapter != null) {
					(Adapter as HorizontalAdapter).Overscroll = value;
				}
			}
		}
		#endregion
	}
}
