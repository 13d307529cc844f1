using PelteLin.NET;
using log4net;
using System.Reflection;

namespace SelvaLix.service
{
	/// <summary>
	/// An answer gives back license information including activation keys and license file
	/// </summary>
	public class Answer : PelteLinObject
	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		public Answer()
		{
			InitBlock();
		}
		/// <summary>
		/// Called by the constructor.
		/// </summary>
		private void InitBlock() //also serves to kill warning "unused logger"
		{
		}
	}
}
