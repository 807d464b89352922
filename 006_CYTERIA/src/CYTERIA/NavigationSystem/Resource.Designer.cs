#pragma warning disable 1591

namespace CYTERIA.NavigationSystem
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		public partial class String
		{
			// aapt resource value: 0x7F020000
			public static int library_name = 2130837504;
		}
	}
}
#pragma warning restore 1591
