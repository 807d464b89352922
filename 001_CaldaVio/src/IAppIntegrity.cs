/*
 * Contract with a single parameterless call that runs an integrity check.
 */
namespace CaldaVio
{
	public interface IAppIntegrity
	{
		void CheckIntegrity ();
	}
}
