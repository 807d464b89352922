/*
 * Logging contract with one method per severity, each taking a context string and a message.
 */
namespace CYTERIA.Logging
{
	public interface ILogger
	{
		void LogInfo (string sContext, string sInfo);

		void LogWarning (string sContext, string sWarning);


		void LogError (string sContext, string sError);

		void LogDebug (string sContext, string sDebug);
	
		void LogTrace (string sContext, string sDebug);
	}
}
