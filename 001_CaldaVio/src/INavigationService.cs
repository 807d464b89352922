/*
 * Contract for route-based navigation: go to a named route, go back, or reset.
 */
namespace CaldaVio
{
	public interface INavigationService
	{
		void Reset();
		void Back();
		void NavigateTo(string route);
	}
}
