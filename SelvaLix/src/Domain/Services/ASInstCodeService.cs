/*
 * Loads and saves installation code records and renders a set of them as an XML info box file for
 * a web page. WriteInfoBoxXMLFile writes one table row per code. It highlights the row whose code
 * matches the UsedInstcodeType stored for the request; getUsedInstCodeType reads that value
 * through ASConfiguration.ConnectionString, not the service's own connection. The static
 * getByQuery and save helpers each open and dispose a MySqlConnection of their own.
 */
using PelteLin.NET.Dapper.Domain.Services;
using SelvaLix.Domain.Entities;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using System;
using MySql.Data.MySqlClient;
using System.IO;
using SelvaLix.Impl;
using SelvaLix.service;
using PelteLinMySQL.NET;

namespace SelvaLix.Domain.Services
{
    public class ASInstCodeService : EntityService<ASInstCodeRepository, ASInstCode>
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ASInstCodeAggregate _myAggregates;

        public ASInstCodeService(System.Data.IDbConnection con) : base(new ASInstCodeRepository(con))
        {
            //default value of the aggregate should be null so that it is not loaded directly
            _myAggregates = null;
        }

        /// <summary>
        /// LoadAll is called when the field is null, then the field is returned.
        /// </summary>
        public ASInstCodeAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {LoadAll(); }

                return _myAggregates;
            }
        }

        /// <summary>
        /// Opens the service's connection only when it is closed and closes only what it opened.
        /// Errors are logged and yield null.
        /// </summary>
        public ASInstCodeAggregate LoadByQuery(string qry, System.Data.IDbTransaction trans = null)
        {
            ASInstCodeAggregate myAggregates = null;
            bool con_state = false;
            try
            {
                if (Repository.Connection.State == System.Data.ConnectionState.Closed)
                {
                    con_state = true;
                    Repository.Connection.Open();
                }

                myAggregates = new ASInstCodeAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            { log.Error(@"Error loading ASInstCode by query", ex); 
            }
            finally
            {
                if (con_state)
                {
                    Repository.Connection.Close();
                }
            }

            return myAggregates;
        }

        /// <summary>
        /// creates/recreates the message for the Instcode infobox
        /// </summary>
        public string WriteInfoBoxXMLFile(ASInstCodeAggregate instcodes, string id, string language, string path)
        { 
            // Returns the written file's path from the "pagecontent" folder on, with forward
            // slashes. It stays empty when the aggregate has no codes, and then no file is
            // written.
            string relativePath = "";
            if (instcodes.Count>0)
            {      
                // path is used as a plain prefix, so it needs a trailing separator, and it must
                // contain "pagecontent" or Substring gets -1 and throws. For example,
                // C:\web\pagecontent\box\ with id 42 writes C:\web\pagecontent\box\R42.xml and
                // returns pagecontent/box/R42.xml.
                path = path + "R" + id + ".xml";
                relativePath = path.Substring(path.IndexOf("pagecontent")).Replace('\\', '/');

                // Opened with append false, so an earlier file for the same id is overwritten.
                StreamWriter sw = new StreamWriter(path, false);

                sw.WriteLine(@"<?xml version='1.0' encoding='utf-8' ?>");
                sw.WriteLine(@"<InfoBoxes>");
                sw.WriteLine(@"<InfoBox>");
                sw.WriteLine(@"<table class='InfoBoxTable'>");
                sw.WriteLine(@"<thead class='InfoBoxHeader'>");
                // The header text comes from LanguageCollection in the requested language.
                sw.WriteLine(@"<tr><td colspan='2'>" + LanguageCollection.getTextForID(language, 306) + "</td></tr>");
                sw.WriteLine(@"</thead>");
                sw.WriteLine(@"<tbody class='InfoBoxDetail'>");
                //determine the inst code that was used to successfully activate the site
                int useInstCode = -1;
                for (int i=0; i<instcodes.Count; i++)
                {
                    ASInstCode instCode = instcodes[i];
                    // The used code type is read only once, from the first code's request, and
                    // compared against every code. All codes are therefore treated as belonging to
                    // that request.
                    if (i == 0)
                    {
                        useInstCode = getUsedInstCodeType(instCode.idxWASRequest);
                    }
                    //output - highlight the instcode that was used to successfully activate the wan
                    if (useInstCode == instCode.Code)
                    {
                        sw.WriteLine("<tr style=\"background-color: #fa5858;\">");
                    }
                    else
                    {
                        sw.WriteLine(@"<tr>");
                    }
                    sw.WriteLine(@"<td>InstCode " + instCode.Code.ToString() + @":</td>");
                    sw.WriteLine(@"<td>" + instCode.Instcode + @"</td>");
                    sw.WriteLine(@"</tr>");
                    sw.WriteLine(@"<tr class='InfoBoxLine'><td colspan='2'></td></tr>");
                }
                sw.WriteLine(@"</tbody>");
                sw.WriteLine(@"</table>");
                sw.WriteLine(@"</InfoBox>");
                sw.WriteLine(@"</InfoBoxes>");

                sw.Close();
            }
            else
            {  //no inst codes
                //no output
            }
            return relativePath;
        }
        /// <summary>
        /// determines the instcode that was used for activating the site based on activation log 
        /// </summary>
        /// <param name="requestId">id of the request</param>
        /// <returns>instcodetype, -1 if the InstCodeType could not be determined</returns>
        private int getUsedInstCodeType(int requestId)
        {
            // Gives -1 when the column is null (through ifnull), when no request row exists (the
            // default passed in), or when the query throws, which is logged.
            int result = -1;

            try
            {
                result = (SWUtilMySql.getIntegerByQuery(ASConfiguration.ConnectionString, string.Format(@"select ifnull(UsedInstcodeType, -1) as UsedInstcodeType from tblWASRequest where idWASRequest = {0}", requestId), "UsedInstcodeType", -1));
            }
            catch (Exception ex)
            {
                log.Error(string.Format(@"Unable to determine the used inst code type for request {0}", requestId), ex);
            }

            return result;
        }//getUsedInstCodeType
        
        /// <summary>
        /// Opens a connection of its own, so LoadByQuery finds it open and leaves closing to the
        /// using block. Null means the open or the load failed; both are logged.
        /// </summary>
        public static ASInstCodeAggregate getByQuery(string connectionString, string qry)
        {
            ASInstCodeAggregate myAggregates = null;

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();

                    ASInstCodeService srv = new ASInstCodeService(con);

                    myAggregates = srv.LoadByQuery(qry);
                };
            }
            catch (Exception ex)
            { log.Error(string.Format(@"Error getting ASInstCode by query"), ex);

            }

            return myAggregates;
        }

        /// <summary>
        /// Reports the base Save result. Any exception is logged and returned as false.
        /// </summary>
        public static bool save(string connectionString, ASInstCode obj)
        {
            bool bResult = false;

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();

                    ASInstCodeService srv = new ASInstCodeService(con);

                    bResult = srv.Save(obj);
                };
            }
            catch (Exception ex)
            {
                log.Error(string.Format(@"Error saving ASInstCode"), ex);

            }

            return bResult;
        }
    }
}
