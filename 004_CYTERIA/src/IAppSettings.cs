namespace CYTERIA
{
	/// <summary>
	/// Interfaccia dei settings memorizzati nel dispositivo
	/// </summary>
	public interface IAppSettings
	{
		/// <summary>
		/// Legge un settings key chiamata key (nella chiave corrente)
		/// </summary>
		string ReadSetting (string key);

		/// <summary>
		/// Scrive un settings con chiave key nella chiave corrente
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		void PutSetting (string key, string value);
	}
}
