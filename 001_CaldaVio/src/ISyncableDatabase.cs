using System.Threading.Tasks;

namespace CaldaVio
{
	public interface ISyncableDatabase
	{
		/// <summary>
		/// Reports whether newer data exists, without applying it.
		/// </summary>
		Task<bool> UpdatesAvailable ();

		/// <summary>
		/// Returns wether an update has been done or not
		/// </summary>
		/// <returns>The update.</returns>
		Task<bool> Update ();
	}
}
