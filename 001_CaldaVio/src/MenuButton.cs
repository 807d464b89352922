/*
 * Builds a coloured menu button with a title, an icon and a navigation route, all from plain
 * strings.
 */
using Android.Content;
using Android.Widget;
using CYTERIA.NavigationSystem;
using System;
using Android.Graphics;
using Android.Runtime;

namespace CaldaVio
{
    public class MenuButton : LinearLayout
    {
        public INavigationService nav { get; set; }

        private Context _ctx;
        private Color _bgcolor;
        private Color _txtcolor;

        private TextView Titolo;
        private ImageView Immagine;

        /// <summary>
        /// This class only stores the route; nothing in it navigates with it.
        /// </summary>
        public string Route { get; set; }

        public MenuButton(Context ctx, string titolo, string immagine, string route, string color, string textcolor) : base (ctx)
        {
            _ctx = ctx;
            // Both colours are parsed before Initialize, which applies them; ParseColor throws on
            // a string it cannot read.
            _bgcolor = Android.Graphics.Color.ParseColor(color);
            _txtcolor = Android.Graphics.Color.ParseColor(textcolor);

            Initialize();

            Titolo.Text = titolo;
            Titolo.SetTypeface(Measures.GetTFBold(this.Context), Android.Graphics.TypefaceStyle.Normal);
            Titolo.SetTextSize(Android.Util.ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.txtMenuSize));
            Route = route;

            // The icon is found by its file name minus ".png", so "btn_info.png" looks up the
            // drawable "btn_info"; GetIdentifier gives 0 when none exists.
            int resID = this.Resources.GetIdentifier(immagine.Replace(".png", string.Empty), "drawable", Context.PackageName);
            Immagine.SetImageResource(resID);
        }

        private void Initialize()
        {
            (_ctx as Android.App.Activity).LayoutInflater.Inflate(Resource.Layout.MenuButton, this);
            this.SetBackgroundColor(_bgcolor);
            Titolo = base.FindViewById<TextView>(Resource.Id.MenuButton_Titolo);
            Titolo.SetTextColor(_txtcolor);
            Immagine = base.FindViewById<ImageView>(Resource.Id.MenuButton_Immagine);
        }
    }
}
