/*
 * Shows a horizontal strip of tappable banner images, one per page. ImageAdapter keeps parallel
 * lists of image views and link strings and hands each page index to an ImageCell, either recycled
 * or new. SetImage places the view in the cell and stores its link, and a tap navigates to
 * "/home/link/" plus that link.
 */
using Android.Content;
using Android.Views;
using CYTERIA.NavigationSystem;
using Components.Droid.Controls;
using Android.Widget;
using System.Collections.Generic;
using System;

namespace CaldaVio
{
    public class ImageCell : MultipageCellView
    {
        public string NavUrl;

        public ImageCell(Context ctx) : base(ctx)
        {

        }

        /// <summary>
        /// sender is the tapped cell itself, so the link read is the one SetImage stored last.
        /// </summary>
        void BannerTouch(object sender, EventArgs e)
        {
            (CYTERIA.NavigationSystem.Container.Default.Resolve<INavigationService>()).NavigateTo("/home/link/" + (sender as ImageCell).NavUrl);
        }

        public void SetImage(ImageView drw, string url)
        {
            this.NavUrl = url;
            var param = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // Overrides the CenterInside set by AddImage, so pages are shown cropped to fill.
            drw.SetScaleType(ImageView.ScaleType.CenterCrop);

            // Empties a recycled cell before the new page's image is added.
            this.RemoveAllViews();
            // A recycled cell's handler is removed first, or taps would navigate several times.
            this.Click -= BannerTouch;
            this.Click += BannerTouch;
            this.AddView(drw, param);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            this.Click -= BannerTouch;
        }
    }

    public class ImageAdapter : MultipageViewSource
    {
        /// <summary>
        /// _imgs and _urls are parallel: index i of each belongs to page i. AddImage adds to both,
        /// and callers adding through Imgs or Urls must keep the lengths equal, since GetPageAt
        /// indexes both with one number.
        /// </summary>
        List<ImageView> _imgs;
        List<string> _urls;

        public ImageAdapter() {
            _imgs = new List<ImageView>();
            _urls = new List<string>();
        }

        public List<ImageView> Imgs {
            get {
                return _imgs;
            }
        }

        public List<string> Urls {
            get {
                return _urls;
            }
        }

        public void AddImage(Android.Graphics.Drawables.Drawable drw, string url)
        {
            ImageView img = new ImageView(Android.App.Application.Context);
            img.SetScaleType(ImageView.ScaleType.CenterInside);
            img.SetImageDrawable(drw);
            _imgs.Add(img);
            _urls.Add(url);
        }

        public override int GetHPages()
        {
            return _imgs.Count;
        }

        /// <summary>
        /// Each horizontal page holds exactly one vertical page.
        /// </summary>
        public override int GetVPages(int hpage)
        {
            return 1;
        }

        public override MultipageCellView GetPageAt(MultipageView mpv, int hpage, int index, MultipageCellView convertView, Android.Views.ViewGroup parent)
        {
            var v = convertView as ImageCell;
            // A recycled cell is reused as it is; SetImage replaces its image and click handler.
            if (v == null) { v = new ImageCell(mpv.Context); }

            v.SetImage(_imgs[hpage], _urls[hpage]);
            return v;
        }

        /// <summary>
        /// Identifies a page by its horizontal index alone; position is unused because every page
        /// has one item.
        /// </summary>
        public override Java.Lang.Object GetItem(int hpage, int position)
        {
            return new Java.Lang.Integer(hpage);
        }

        public override long GetItemId(int hpage, int position)
        {
            return hpage;
        }
    }

    public class BannerLink
    {
        public BannerLink() { }

        public Android.Graphics.Drawables.Drawable BannerImage { get; set; }
        public string URL { get; set; }
    }

    /// <summary>
    /// A banner shown on its own.
    /// </summary>
    public class BannerSimple : BannerLink
    {
    }

    /// <summary>
    /// A banner of a horizontal strip.
    /// </summary>
    public class ImageLink : BannerLink
    {
    }
}
