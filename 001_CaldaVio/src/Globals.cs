/*
 * Process-wide mutable state shared by screens: search filters, the last search route, the bottom
 * bar scroll position and the picker for random background images.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using CYTERIA;
using CaldaVio.ViewModels;
using CaldaVio.Models;
using SQLite;
using CYTERIA.Logging;

namespace CaldaVio
{
	public static class Globals
	{
		public static bool NoDataList =true;
		public const string SyretorUrl = "https://services.example/BFSGW/buckets.ashx";
		public const string BucketName = "adriacost";
		public static string URLJsonDictPattern ="http://contents.example/guide/dictionary/dict_{0}.json";
		public static int iLastBarPosition=0;
		public static float navBarOffset=0f;

		static List<string> filtraDove = new List<string>();
		/// <summary>
		/// The default date window runs from today to one year ahead; the setter restores this when
		/// given null.
		/// </summary>
		static DateTime[] filtraQuando = new DateTime[2] {DateTime.Today,DateTime.Today.AddYears(1)};
		static List<string> filtraCanale = new List<string>();

		public static string LastSearchNavRoute = string.Empty;
		public static string LastSearch = string.Empty;

		public static List<string> FiltraDove {
			get {
				return filtraDove;
			}
			
			set {
				// Null is replaced by an empty list, so callers can read FiltraDove without a null
				// check.
				filtraDove = value ?? new List<string>();
			}
		}

		public static DateTime[] FiltraQuando{
			get {
				return filtraQuando;
			}
			
			set {
				filtraQuando = value ?? new DateTime[2] {DateTime.Today,DateTime.Today.AddYears(1)};
			}
		}

		public static List<string> FiltraCanale {
			get {
				return filtraCanale;
			}
			
			set {
				filtraCanale = value ?? new List<string>();
			}
		}

		public static string GetBackgroundImage(){
			Random casuale = new Random();
			// Next's upper bound is exclusive, so the number is 1 to 14. For 7 the result is
			// "Assets/Images/Background/foto7.jpg", which randomizeBackground splits on '/' to
			// take "foto7.jpg".
			int numero_immagine = casuale.Next( 1, 15 );
			var directory="Assets/Images/Background/foto";
			string file=directory+numero_immagine.ToString()+".jpg";
			return  file;
		}
	}
}
