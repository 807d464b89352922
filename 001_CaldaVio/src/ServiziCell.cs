/*
 * A service list cell that inflates its layout into itself and styles the title. Each update shows
 * the title in upper case, picks the image by service number and keeps that number in the view's
 * Tag.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using CaldaVio;
using CYTERIA;
using CYTERIA.AndroidToolkit;

namespace CaldaVio
{
    [CustomCell(Height = 63)]
    public class ServiziCell : LinearLayout
    {
       public ServiziCell (Context context) : base(context)
       {
           Initialize ();
       }

	public TextView Titolo { get; set; }
	public ImageView Immagine { get;set;}

        void Initialize ()
        {
	    // The context must be an Activity, otherwise the as-cast gives null and this line throws.
	    var view = (this.Context as Activity).LayoutInflater.Inflate(Resource.Layout.ServiziCell, this);
	    Titolo = view.FindViewById<TextView>(Resource.Id.cellTitle);
		Titolo.SetTypeface (Measures.GetTFRegular (this.Context), Android.Graphics.TypefaceStyle.Normal);
		Titolo.SetTextSize(Android.Util.ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.basetext_normal));
	    Immagine = view.FindViewById<ImageView>(Resource.Id.btnservizi);
        }

	public void UpdateWithItem (string titolo, int iServizio)
	{
		Titolo.Text = titolo.ToUpper();

		// For example, service 3 looks up the drawable named btnservizi3; GetIdentifier returns 0
		// when no such drawable exists.
		var resourceId = Resources.GetIdentifier ("btnservizi" + iServizio.ToString (), "drawable", this.Context.PackageName);
		Tag = iServizio;
		Immagine.SetImageResource (resourceId);
	}

	static Dictionary<string,Drawable> scaled = new Dictionary<string,Drawable> ();
    }
}
