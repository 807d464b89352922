using CYTERIA.Maps;

namespace CaldaVio.SL
{
	/// <summary>
	/// This holds an address found from coordinates. Any field may be null when the lookup does not
	/// supply it; Street in particular may not come from the lookup call.
	/// </summary>
	public class ReverseLocation
	{
		public ReverseLocation()
		{
		}

		/// <summary>
		/// Regione
		/// </summary>
		/// <value>The region.</value>
		public string Region   {get; set;}
		/// <summary>
		/// Localita' città
		/// </summary>
		/// <value>The city.</value>
		public string City {get;set;}
		/// <summary>
		/// Contrada/Frazione/Sub-Città
		/// </summary>
		/// <value>The sub.</value>
		public string Sub {get;set;}
		/// <summary>
		/// CAP
		/// </summary>
		/// <value>The postal code.</value>
		public string PostalCode {get;set;}
		/// <summary>
		/// Provincia
		/// </summary>
		/// <value>The province.</value>
		public string Province {get;set;}
		/// <summary>
		/// nazione (es Italia)
		/// </summary>
		/// <value>The country.</value>
		public string Country {get;set;}
		/// <summary>
		/// Sigla nazione (es: IT)
		/// </summary>
		/// <value>The country code.</value>
		public string CountryCode {get;set;}
		/// <summary>
		/// Via ma non e' detto che provenga dalla chiamata
		/// </summary>
		/// <value>The street.</value>
		public string Street {get;set;}
		/// <summary>
		/// Numero civico.
		/// </summary>
		/// <value>The number.</value>
		public string Number {get;set;}

		/// <summary>
		/// Every field is listed by name, with null fields shown as empty, for logging and
		/// debugging.
		/// </summary>
		public override string ToString ()
		{
			return string.Format ("[ReverseLocation: Region={0}, City={1}, Sub={2}, PostalCode={3}, Province={4}, Country={5}, CountryCode={6}, Street={7}, Number={8}]", Region, City, Sub, PostalCode, Province, Country, CountryCode, Street, Number);
		}
	}
}
