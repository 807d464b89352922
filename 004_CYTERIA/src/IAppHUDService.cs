/*
 * Contract to show a progress indicator with optional text and dismiss it.
 */
namespace CYTERIA
{
	public interface IAppHUDService 
	{
		void ShowProgress (string text = null, float progress = -1);
		void Dismiss ();
	}
}
