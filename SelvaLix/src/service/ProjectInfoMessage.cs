/*
 * Carries a project name, a result code and a message for one project, and writes them as one
 * debug log line tagged with an index the caller supplies.
 */
using log4net;
using System.Reflection;


namespace SelvaLix.service
{
    public class ProjectInfoMessage
    {
        private static readonly ILog log
            = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Code stays 3999 until a caller sets it.
        /// </summary>
        private int _code = 3999;
        private string _msg, _projectname;
        public int Code { get => _code; set => _code = value; }
        public string Projectname { get => _projectname; set => _projectname = value; }
        public string Msg { get => _msg; set => _msg = value; }

        public ProjectInfoMessage()
        {
        }

        public void LogMe(int idx)
        {
            log.Debug($"{idx} - Project {Projectname} returns {Code}: {Msg}");
        }
    }
}
