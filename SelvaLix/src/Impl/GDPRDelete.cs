/*
 * Anonymises one customer. Every non-empty personal field of the CustomerInfo, and of the requests
 * linked to it by id or e-mail, is overwritten with a dated marker text. IP addresses lose their
 * last part, and host names in activation slots are replaced. All writes run in one transaction on
 * one connection, so a failure leaves the data unchanged. doGDPRDelete returns 0 on success, 3067
 * when the customer does not exist, 3008 when the transaction fails and 3998 for any other error.
 */
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Services;
using SelvaLix.service;
using log4net;
using MySql.Data.MySqlClient;
using System;
using System.Reflection;

namespace SelvaLix.Impl
{
    /// <summary>
    /// Implementation for GDPR Deleting customer entries
    /// </summary>
    public class GDPRDelete
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static int doGDPRDelete(int idxCustomerInfo)
        {
            int result = 0;

            try
            {
                // First get CI
                ASCustomerInfoAggregate cis = ASCustomerInfoService.getByQuery(ASConfiguration.ConnectionString, string.Format("SELECT * FROM tblCustomerInfo WHERE idCustomerInfo = {0}", idxCustomerInfo));
                // Exactly one row is expected for the id; no match leads to 3067 and no writes at
                // all.
                if (cis.Count == 1)
                {
                    // The e-mail is read before anonymising so that requests stored only under
                    // this address are found as well. These requests are loaded before the
                    // transaction is opened.
                    string email = cis[0].eMail;

                    // First Step: Load all requests from this ci
                    ASRequestAggregate rqs = ASRequestService.getRequestsForCustomerOrEmail(ASConfiguration.ConnectionString, idxCustomerInfo, email);

                    using (MySqlConnection con = new MySqlConnection(ASConfiguration.ConnectionString))
                    {
                        con.Open();
                        MySqlTransaction trans = con.BeginTransaction();
                        // The marker holds the current date in year-month-day form and is the same
                        // for every field changed in this run.
                        string gdprDeleteText = string.Format("GDPR Deleted {0:yyyy-MM-dd}", DateTime.Now);

                        try
                        {
                            // For each request, update GDPR - fields
                            foreach(var rq in rqs)
                            {
                                using (MySqlCommand cmd = new MySqlCommand(
                                    string.Format(@"
UPDATE tblWASActivationSlot 
SET Hostname = '{0}'
WHERE idxRequestForInstcodes = {1}
  AND IFNULL(Hostname, '') <> '';" , gdprDeleteText, rq.idWASRequest), con, trans))    
                                {
                                    // Only slots that already have a host name are changed; empty
                                    // ones stay as they were.
                                    cmd.ExecuteNonQuery();

                                    // Each field is replaced only when it is non-empty. IPAddress
                                    // keeps everything before its last dot and appends ".0":
                                    // LOCATE on the reversed string gives the last dot's distance
                                    // from the end. For example, "w.x.y.z" has length 7 and
                                    // distance 2, so it keeps the left 5 characters "w.x.y" and
                                    // becomes "w.x.y.0".
                                    cmd.CommandText = string.Format(@"
UPDATE tblWASRequest
SET eMail = IF(IFNULL(EMail, '') = '', EMail, '{0}'),
Customername = IF(IFNULL(Customername, '') = '', Customername, '{0}'),
IPAddress = IF(IFNULL(IPAddress, '') = '', IPAddress,  CONCAT(left(IPAddress, length(IPAddress)-LOCATE('.', REVERSE(IPAddress) )), '.0')),
Hostname = IF(IFNULL(Hostname, '') = '', Hostname, '{0}'),
Domain = IF(IFNULL(Domain, '') = '', Domain, '{0}'),
Username = IF(IFNULL(Username, '') = '', Username, '{0}')
WHERE idWASRequest = {1};", gdprDeleteText, rq.idWASRequest);
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // Now update the customerinfo record
                            cis[0].City = string.IsNullOrEmpty(cis[0].City) ? cis[0].City : gdprDeleteText;
                            cis[0].CompanyName = string.IsNullOrEmpty(cis[0].CompanyName) ? cis[0].CompanyName : gdprDeleteText;
                            cis[0].Country = string.IsNullOrEmpty(cis[0].Country) ? cis[0].Country : gdprDeleteText;
                            cis[0].eMail = string.IsNullOrEmpty(cis[0].eMail) ? cis[0].eMail : gdprDeleteText;
                            cis[0].FirstName = string.IsNullOrEmpty(cis[0].FirstName) ? cis[0].FirstName : gdprDeleteText;
                            cis[0].LastName = string.IsNullOrEmpty(cis[0].LastName) ? cis[0].LastName : gdprDeleteText;
                            cis[0].Phone1 = string.IsNullOrEmpty(cis[0].Phone1) ? cis[0].Phone1 : gdprDeleteText;
                            cis[0].Phone2 = string.IsNullOrEmpty(cis[0].Phone2) ? cis[0].Phone2 : gdprDeleteText;
                            cis[0].StreetAddress1 = string.IsNullOrEmpty(cis[0].StreetAddress1) ? cis[0].StreetAddress1 : gdprDeleteText;
                            cis[0].StreetAddress2 = string.IsNullOrEmpty(cis[0].StreetAddress2) ? cis[0].StreetAddress2 : gdprDeleteText;
                            cis[0].WebAddress = string.IsNullOrEmpty(cis[0].WebAddress) ? cis[0].WebAddress : gdprDeleteText;
                            // Unlike the other fields, a non-empty ZIP is set to an empty string
                            // rather than to the marker.
                            cis[0].ZIP = string.IsNullOrEmpty(cis[0].ZIP) ? cis[0].ZIP : "";

                            ASCustomerInfoService cisv = new ASCustomerInfoService(con);
                            // This save uses the same transaction, so the customer change commits
                            // or rolls back together with the request updates.
                            cisv.Save(cis[0], trans);

                            log.Debug(string.Format("Successfully GDPR Deleted CustomerInfo {0} (EMail {1}) with {2} requests", idxCustomerInfo, email, rqs.Count));

                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            log.Error(string.Format("Error GDPR Deleting Request for CustomerInfo {0} (EMail {1})", idxCustomerInfo, email), ex);
                            result = 3008;
                            // Rollback undoes all slot and request updates already made in this
                            // run.
                            trans.Rollback();
                        }
                    }
                }
                else
                {
                    log.Error(string.Format("CustomerInfo {0} does not exist and could not be GDPR-deleted!", idxCustomerInfo));
                    result = 3067;
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error deleting(GDPR)"), ex);
                result = 3998;
            }
        
            return result;
        }
    }
}
