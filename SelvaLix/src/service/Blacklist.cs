using PelteLin.NET;
using log4net;
using System.Reflection;

namespace SelvaLix.service
{
	/// <summary>
	/// A single blacklist entry.
	/// </summary>
	public class Blacklist : PelteLinObject
	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		public Blacklist()
		{
			InitBlock();
		}
		private void InitBlock() //also serves to kill warning "unused logger"
		{
		}
		/// <summary>
		/// returns true, if a request or single keys of the request are
		/// on blacklist
		/// </summary>
		public bool isARequestValueOnBlacklist(LPRequest req, string ip){
			// Always returns false, whatever the request or IP.
			bool retVal=false;
			return retVal;
		}
	}
}
