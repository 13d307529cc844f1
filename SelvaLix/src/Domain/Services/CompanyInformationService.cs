using System;
using System.Linq;
using System.Text;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;
using System.Data;
using MySql.Data.MySqlClient;
using Dapper;
using System.IO;
using PelteLinMySQL.NET;

[assembly: log4net.Config.XmlConfigurator(Watch = true)]
namespace SelvaLix.Domain.Services
{
    /// <summary>
    /// Class CompanyInformationService for performing Services (aka Use Cases) with CompanyInformation objects.  From SfBRefImpEditor
    /// </summary>
    public class CompanyInformationService : PelteLin.NET.Dapper.Domain.Services.EntityService<CompanyInformationRepository, CompanyInformation>
    {
        // MyAggregates is stored as a member field
        CompanyInformationAggregate _myAggregates;
        ///<summary>Get MyAggregates property which is a CompanyInformationAggregate of the objects loaded in this service.</summary>
        public CompanyInformationAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                    _myAggregates = new CompanyInformationAggregate(LoadAll(null)); //This loads all with repository.LoadAll()

                return _myAggregates;
            }
        }

        ///<summary>Contructor taking a connection as the only parameter. Initialises both Repository and MyAggregates</summary>
        public CompanyInformationService(IDbConnection con)
            : base(new CompanyInformationRepository(con))
        {
            _myAggregates = null;
        }

        /// <summary>
        /// LoadByQuery(string qry) - Loads  objects by custom query from database by calling repository.LoadByQuery(qry,trans) 
        /// </summary>
        /// <param name="qry">An sql-query provided by the user in form of a string returning the requested CompanyInformation 
        /// objects after execution</param>
        public CompanyInformationAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            // Stays null when the query fails, because errors are logged, not thrown. An empty
            // aggregate means the query ran and matched no rows.
            CompanyInformationAggregate aggregate = null;
            bool conMine = false;

            try
            {
                // The connection is opened here only when the caller left it closed, and conMine
                // records that. The finally block then closes only a connection this method
                // opened, so a caller's open connection stays open afterwards.
                if (Repository.Connection.State == ConnectionState.Closed)
                {
                    conMine = true;
                    Repository.Connection.Open();
                }

                aggregate = new CompanyInformationAggregate(Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                log.Error("Error loading CompanyInformation by query", ex);
            }
            finally
            {
                if (conMine)
                {
                    Repository.Connection.Close();
                }
            }

            return aggregate;
        }


        // ---------------------------------------------------------------------------------------
        #region my custom methods
        // ---------------------------------------------------------------------------------------

        // Define other methods and custom logic for this class 
        static new log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        //.. ---------------- getByQuery
        public static CompanyInformationAggregate getByQuery(string connectionString, string qry)
        {
            // Opens a new connection for this one call and disposes it on leaving the using block.
            // Any failure is logged and null is returned.
            CompanyInformationAggregate aggregate = null;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    CompanyInformationService cis = new CompanyInformationService(conn);
                    aggregate = cis.LoadByQuery(qry);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting CompanyInformation by query"), ex);
            }

            return aggregate;
        }

        //.. ---------------- getIt
        public static CompanyInformation getIt(string connectionString)
        {
            // Null means loading failed. An empty table yields a new, unsaved CompanyInformation,
            // so callers can't tell an empty table from a stored record by null alone.
            CompanyInformation entity = null;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    CompanyInformationService cis = new CompanyInformationService(conn);

                    CompanyInformationAggregate ag = cis.LoadByQuery("SELECT * FROM tblCompanyInformation");
                    
                    if (ag != null)
                    {
                        // The table is expected to hold exactly one row. Extra rows are tolerated:
                        // a warning is logged and the first row returned is used.
                        switch (ag.Count)
                        {
                            case 0:
                                log.Debug(string.Format("No record of CompanyInformation availlable - using a new one"));
                                entity = new CompanyInformation();
                                break;
                            case 1:
                                entity = ag[0];
                                break;
                            default:
                                log.Warn(string.Format("There are {0} records for CompanyInformation instead of the expected one record! Using the first.", ag.Count));
                                entity = ag[0];
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting the only CompanyInformation"), ex);
            }

            return entity;
        }

        //.. ---------------- save
        public static bool save(string connectionString, CompanyInformation obj)
        {
            bool ret = false;

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    CompanyInformationService cis = new CompanyInformationService(conn);
                    ret = cis.Save(obj);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error saving CompanyInformation"), ex);
            }

            return ret;
        }

        //.. ---------------- getCompanyTimezone
        /// <summary>
        /// Get CompanyInformation.Timezone. If it is not defined an error is logged,
        /// and an empty string is returned
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static string getCompanyTimezone(string connectionString)
        {
            // Unlike getIt, an empty table gives no new entity here. The caller receives the empty
            // string, and the error is logged.
            string ret = string.Empty;

            CompanyInformationAggregate ag = getByQuery(connectionString, "SELECT * FROM tblCompanyInformation;");

            if (ag != null && ag.Count > 0)
            {
                if (ag.Count > 1)
                {
                    log.Warn(string.Format("Not just 1 but {0} CompanyInformation. Using the first ({1})...", ag.Count, ag[0].CompanyName));
                }

                // Passed through as stored; this method does no check or conversion on the value.
                ret = ag[0].Timezone;
            }
            else
            {
                log.Error(string.Format("Can not find a CompanyInformation. No Timezone to return"));
            }

            return ret;
        }

        //.. ---------------- getLogoInto
        /// <summary>
        /// Try to get the logo from the database and store it as file to the given destPath.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="destPath"></param>
        /// <param name="ci"></param>
        /// <returns></returns>
        public static bool getLogoInto(string connectionString, string destPath, CompanyInformation ci)
        {
            // True only when a row with a non-null logo was found and fully written to destPath.
            bool ret = false;


            try
            {


                // Deleting first matters because the FileStream below uses OpenOrCreate, which
                // does not truncate. Without it, a shorter logo would leave the old file's
                // trailing bytes in place. If no logo is found, the old file is still gone and no
                // new one is created.
                if (File.Exists(destPath))
                {
                    log.Debug(string.Format("File {0} already exists and will be removed...", destPath));
                    File.Delete(destPath);
                }


                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    

                    // retrieve image to MemoryStream 
                    string strCmd = "SELECT LogoImg FROM tblCompanyInformation WHERE LogoImg IS NOT NULL;";
                    // With no ci, the first row returned that has any logo is used.
                    if (ci != null)
                    {
                        strCmd = "SELECT LogoImg FROM tblCompanyInformation WHERE idCompanyInformation = @id AND LogoImg IS NOT NULL;";
                    }
                    MySqlCommand cmd = new MySqlCommand(strCmd, conn);
                    if (ci != null)
                    {
                        cmd.Parameters.AddWithValue("@id", ci.idCompanyInformation);
                    }

                    // The blob is copied in 100-byte chunks. Example: for 250 bytes, two full
                    // reads write 200 bytes, the third read returns 50, and those 50 are written
                    // after the loop.
                    long bytesRead = 0;
                    int bytesRequest = 100;
                    long bytesReturned;
                    byte[] byteBuffer = new byte[bytesRequest];


                    conn.Open();

                    // SequentialAccess streams the column rather than buffering the whole row, so
                    // GetBytes must be called with increasing offsets, as this loop does.
                    using (MySqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        if (rdr.Read())
                        {
                            // Create a file to hold the output.
                            using (FileStream fs = new FileStream(destPath, FileMode.OpenOrCreate, FileAccess.Write))
                            {
                                using (BinaryWriter bw = new BinaryWriter(fs))
                                {
                                    // Reset the starting byte for a new BLOB.
                                    bytesRead = 0;

                                    // Read bytes into outbyte[] and retain the
                                    // number of bytes returned.
                                    bytesReturned = rdr.GetBytes(0, bytesRead, byteBuffer, 0, bytesRequest);

                                    // Continue reading and writing while there are bytes beyond
                                    // the size of the buffer.
                                    while (bytesReturned == bytesRequest)
                                    {
                                        // Write the buffer to the output file.
                                        bw.Write(byteBuffer);
                                        bw.Flush();

                                        // Reposition the start index to the end of the last buffer and fill the
                                        // buffer.
                                        bytesRead += bytesRequest;
                                        // A read returning fewer than 100 bytes ends the loop. For
                                        // a blob that is an exact multiple of 100, the last read
                                        // returns 0 and nothing more is written.
                                        bytesReturned = rdr.GetBytes(0, bytesRead, byteBuffer, 0, bytesRequest);
                                    }

                                    // Write the remaining buffer.
                                    bw.Write(byteBuffer, 0, (int)bytesReturned);
                                    bw.Flush();
                                    ret = true;
                                }
                            } // from getLogoInto using FileStream and BinaryWriter
                        }
                        else
                        {
                            log.Debug(string.Format("No image found"));
                        }
                    }
                }


            } // from try
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting logo from database"), ex);
            }

            return ret;
        }


        //.. ---------------- storeLogo
        /// <summary>
        /// Try to get the logo from the file system and store it as Blob into the database.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="sourcePath"></param>
        /// <param name="ci"></param>
        /// <returns></returns>
        public static bool storeLogo(string connectionString, string sourcePath, CompanyInformation ci)
        {
            // True only when exactly one row was updated with the file's bytes.
            bool ret = false;


            try
            {
                int idCompanyInformation;
                //Get the idCompanyInformation to store its new logo
                if (ci == null)
                {
                    // With no ci, the row with the highest id gets the logo. -1 is passed as the
                    // fallback, and an id of -1 matches no row, so the update affects nothing and
                    // false is returned.
                    idCompanyInformation = SWUtilMySql.getIntegerByQuery(connectionString, string.Format("SELECT MAX(idCompanyInformation) AS maxid FROM tblCompanyInformation;"), "maxid", -1);

                }
                else 
                {
                    idCompanyInformation = ci.idCompanyInformation;
                }

                
                //// Initialize a file stream for reading the image file.
                using (FileStream fs = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader sr = new BinaryReader(fs))
                    {
                        // Initialize a byte array with size of stream.
                        byte[] imgByteArr = sr.ReadBytes((int)fs.Length);


                        //write image, byte array into MySQL field 
                        using (MySqlConnection conn = new MySqlConnection(connectionString))
                        {
                            MySqlCommand cmd = new MySqlCommand("UPDATE tblCompanyInformation SET LogoImg = @BlobFile WHERE idCompanyInformation = @id;", conn);

                            // Typed as LongBlob so the parameter carries raw bytes for the blob
                            // column.
                            MySqlParameter paramImg = new MySqlParameter("@BlobFile", MySqlDbType.LongBlob);
                            cmd.Parameters.Add(paramImg);
                            paramImg.Value = imgByteArr;
                            cmd.Parameters.AddWithValue("@id", idCompanyInformation);

                            conn.Open();
                            ret = (cmd.ExecuteNonQuery() == 1);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error storing logo in the database"), ex);
            }

            return ret;
        }


        //.. ---------------- clearLogo
        /// <summary>
        /// Empty the logo field in the database.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="ci"></param>
        /// <returns></returns>
        public static bool clearLogo(string connectionString, CompanyInformation ci)
        {
            // True only when exactly one row had its logo set to NULL.
            bool ret = false;


            try
            {
                int idCompanyInformation;
                //Get the idCompanyInformation to clear its logo
                if (ci == null)
                {
                    // Same target choice as storeLogo: the highest id when ci is null, otherwise
                    // ci's own id.
                    idCompanyInformation = SWUtilMySql.getIntegerByQuery(connectionString, string.Format("SELECT MAX(idCompanyInformation) AS maxid FROM tblCompanyInformation;"), "maxid", -1);
                }
                else
                {
                    idCompanyInformation = ci.idCompanyInformation;
                }


                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    MySqlCommand cmd = new MySqlCommand("UPDATE tblCompanyInformation SET LogoImg = NULL WHERE idCompanyInformation = @id;", conn);
                    cmd.Parameters.AddWithValue("@id", idCompanyInformation);

                    conn.Open();
                    ret = (cmd.ExecuteNonQuery() == 1);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error clearing logo from database"), ex);
            }
            return ret;
        }

        #endregion
    }
}
