// Written for this build from its caller (CreateSerialnumber.aspx.cs uses KeyGenerator but the first commit does
// not hold it): makes serial numbers of the default kind from the project's licence definition and stores them.
using System;
using System.Collections.Generic;
using System.Web;
using log4net;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.Impl;
using SelvaLix.service;

namespace MelriRa
{
    public static class KeyGenerator
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(KeyGenerator));

        /// <summary>
        /// Makes numberOfSNs serial numbers in one transaction (all or none) and links customer and reseller. On
        /// success it returns "idWASActivation~customer~reseller" of the last key and the keys in infoString
        /// ("&lt;br/&gt;"-separated, with their description when keyDetails is set); on failure the error text.
        /// </summary>
        public static string GenerateSerialnumber(string project, string module, string additionalDays, string expiryDate, int amount,
            bool keyDetails, bool storeKey, bool storeInFile, string externalGroup, string externalId, bool isLocked, int maxTries,
            string customerId, string resellerId, string resellerName, string notice, string hostName, int numberOfSNs,
            string language, string createdBy, ref string infoString, ref string infoHeader, WebProjects projects,
            string userDirectory, HttpResponse response, HttpServerUtility server, bool unlimitedInstallations, LPWebFrontend lpwebfrontend)
        {
            // Fails with the "specify.field" error before any database work when the project is
            // neither an id nor a description of a known project.
            WebProject prj = projects.getProjectByIdOrDesc(project);
            if (prj == null)
            {
                return LPWASLanguageCollection.getErrorText(language, "specify.field", project);
            }
            string moduleId = LPWebFrontend.AcquireModuleID(module);
            string result = string.Empty;
            List<string> keys = new List<string>();
            try
            {
                using (MySqlConnection connection = new MySqlConnection(ASConfiguration.ConnectionString))
                {
                    connection.Open();
                    // All inserts of this call share one transaction, so a failure on any key
                    // rolls back every key and customer link made before it.
                    MySqlTransaction transaction = connection.BeginTransaction();
                    try
                    {
                        ASActivationService service = new ASActivationService(connection);
                        // With numberOfSNs at 0 or less, the loop never runs. The empty
                        // transaction commits, the result is "", and infoString becomes "".
                        for (int i = 0; i < numberOfSNs; i++)
                        {
                            string keyStr = KeyGeneration.GenerateSerialNumber(prj, moduleId, amount, additionalDays, expiryDate, unlimitedInstallations);
                            // An empty key aborts the whole batch through the rollback below.
                            if (string.IsNullOrEmpty(keyStr))
                            {
                                throw new Exception(LanguageCollection.getTextForID(language, 127));
                            }
                            if (storeKey)
                            {
                                ASActivation act = new ASActivation
                                {
                                    Projectname = prj.Projectname,
                                    ModuleID = moduleId,
                                    Entrykey = keyStr,
                                    Keytype = 2,
                                    ExternalGroup = externalGroup,
                                    ExternalID = externalId,
                                    IsLocked = isLocked,
                                    Notice = notice,
                                    CreatedBy = createdBy
                                };
                                // MaxTries is set only for positive values; otherwise the
                                // ASActivation default stays.
                                if (maxTries > 0)
                                {
                                    act.MaxTries = maxTries;
                                }
                                if (!service.Save(act, transaction))
                                {
                                    throw new Exception(LanguageCollection.getTextForID(language, 127));
                                }
                                // Customer and reseller are linked by the same insert. An empty id
                                // skips its link, and equal ids insert the same link twice.
                                foreach (string idCustomer in new[] { customerId, resellerId })
                                {
                                    if (!string.IsNullOrEmpty(idCustomer))
                                    {
                                        MySqlCommand cmd = new MySqlCommand("insert into tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) values (@c, @a)", connection, transaction);
                                        cmd.Parameters.AddWithValue("@c", idCustomer);
                                        cmd.Parameters.AddWithValue("@a", act.idWASActivation);
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                                // The result is overwritten per key, so only the last one counts.
                                // Example: with storeKey set, three keys, customer "12" and no
                                // reseller, the result is "<id of third key>~12~".
                                result = act.idWASActivation + "~" + customerId + "~" + resellerId;
                            }
                            else
                            {
                                // Without storeKey, nothing is written and the id part stays
                                // empty, e.g. "~12~5".
                                result = "~" + customerId + "~" + resellerId;
                            }
                            // A description is added only when keyDetails is set and storeInFile
                            // is not, e.g. "KEY (Name: Value, ...)".
                            keys.Add(keyDetails && !storeInFile ? keyStr + " (" + Describe(prj.Projectname, keyStr, language) + ")" : keyStr);
                        }
                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        // The rollback happens before the exception reaches the outer catch, which
                        // turns it into the returned message.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error creating serial numbers", ex);
                // On failure the returned string is the error text, and infoString and infoHeader
                // keep their incoming values.
                return ex.Message;
            }
            infoHeader = LanguageCollection.getTextForID(language, 411);
            infoString = string.Join("<br/>", keys);
            return result;
        }

        private static string Describe(string project, string key, string language)
        {
            List<string> parts = new List<string>();
            // Joins each analysis entry as "key: value", separated by ", ", in the order
            // analyzeKeyForProject yields them.
            foreach (KeyValuePair<string, string> kv in KeyGeneration.analyzeKeyForProject(project, key, language))
            {
                parts.Add(kv.Key + ": " + kv.Value);
            }
            return string.Join(", ", parts);
        }
    }
}
