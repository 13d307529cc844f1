using PelteLin.NET;

namespace SelvaLix.service
{
	/// <summary>
	/// company information and hosting data, maintained by AS
	/// </summary>
	public class CompanyInformation : PelteLinObject
	{
		/// <summary>
		/// Fields are defined by CompanyInformations.
		/// </summary>
		public CompanyInformation()
		{
		}
	}
}
