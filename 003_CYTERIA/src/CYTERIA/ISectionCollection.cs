/*
 * Section titles and matching start positions a list source can supply.
 */
using Android.Views;

namespace CYTERIA
{
	public interface ISectionCollection
	{
		string[] SectionTitles { get; }
		int[] SectionIndexes { get; }
	}
}
