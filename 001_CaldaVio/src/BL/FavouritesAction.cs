/*
 * FavouriteAction pairs a navigation key with an added flag whose inverse is Removed; Favourite is
 * a SQLite row keyed by NavigationKey.
 */
using System;
using SQLite;

namespace CaldaVio.BL
{
	public class FavouriteAction
	{
		public FavouriteAction ()
		{
		}
		public string NavigationKey{ get; set; }
		public bool Added{ get; set;}
		/// <summary>
		/// Removed has no storage of its own; setting it to true sets Added to false.
		/// </summary>
		public bool Removed{ get{return !Added;} set{Added = !value;}}
	}

	public class Favourite
	{
		public Favourite ()
		{
		}

		[PrimaryKey]
		public string NavigationKey{ get; set; }

		[Indexed]
		public string FavType{ get; set; }

		public int RefID{ get; set; }

		public DateTime DateAdded{get;set;}

		public string Language{ get; set; }
	}

}
