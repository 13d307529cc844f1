/*
 * Gives data access to licence records and copies a file between disk and the FileContent column
 * of tblPLicence. Instances share one repository connection and cache every record on the first
 * read of MyAggregates. The static helpers work from a connection string, or from a caller's
 * connection and transaction. Reading streams the blob to a file in small pieces, writing sends
 * the whole file as one blob parameter, and clearing sets the column to NULL. Each file method
 * logs any exception and returns false.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;

using PelteLin;

using PelteLinMySQL.NET;
using PelteLin.NET.Dapper.Domain.Services;

using SelvaLix.Domain.Entities;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;

using MySql.Data.MySqlClient;

namespace SelvaLix.Domain.Services
{
    public class PLicenceService : EntityService<PLicenceRepository, PLicence>
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
                               System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Filled by MyAggregates from the result of LoadAll on first access.
        /// </summary>
        private PLicenceAggregate _myAggregates;

        public PLicenceService(IDbConnection con)
            : base(new PLicenceRepository(con))
        {
            _myAggregates = null;
        }


        public PLicenceAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    // A throwing LoadAll leaves the field null, so the next read retries.
                    _myAggregates = new PLicenceAggregate(LoadAll());
                }
                return _myAggregates;
            }
        }

        public PLicenceAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            PLicenceAggregate retv = null;

            // Lets the finally block close only a connection this call opened.
            bool weOpenedConnection = false;

            try
            {
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    weOpenedConnection = true;
                    this.Repository.Connection.Open();
                }

                retv = new PLicenceAggregate(this.Repository.LoadByQuery(qry, trans));

            }
            catch (Exception e)
            {
                log.Error("Error loading PLicence by query", e);
            }
            finally
            {
                if (weOpenedConnection)
                {
                    this.Repository.Connection.Close();
                }
            }
            return retv;
        }


        /// <summary>
        /// True only when the licence row has non-null FileContent and all of it was written. An
        /// existing target file is removed first, so if no row is found the file is gone
        /// afterwards.
        /// </summary>
        public static bool getFileContentFromDBIntoFile(string connectionString, string targetFile, PLicence plic)
        {
            bool retv = false;

            try
            {
                if (File.Exists(targetFile))
                {
                    log.Debug(string.Format("File {0} already exists and will be removed...", targetFile));
                    File.Delete(targetFile);
                }
                // open connection
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    // Filtering on IS NOT NULL means a NULL blob takes the same path as a missing
                    // licence.
                    string selectstr = string.Format("SELECT FileContent FROM tblPLicence WHERE idPLicence = {0} AND FileContent IS NOT NULL;", plic.idPLicence);
                    MySqlCommand mfrCommand = new MySqlCommand(selectstr, connection);
                    long startIndex = 0;
                    // Pieces of 100 bytes are copied through one buffer that is reused for each
                    // read.
                    int chunksize = 100;
                    long retval;
                    byte[] outbyte = new byte[chunksize];
                    connection.Open();
                    // With SequentialAccess the column is streamed and must be read in rising
                    // offset order, which the loop keeps.
                    MySqlDataReader myReader = mfrCommand.ExecuteReader(CommandBehavior.SequentialAccess);
                    using (myReader)
                    {
                        if (myReader.Read())
                        {
                            using (FileStream fs = new FileStream(targetFile, FileMode.OpenOrCreate, FileAccess.Write))
                            {
                                using (BinaryWriter bw = new BinaryWriter(fs))
                                {
                                    startIndex = 0;
                                    // The return value is the count of bytes actually copied into
                                    // the buffer.
                                    retval = myReader.GetBytes(0, startIndex, outbyte, 0, chunksize);
                                    // Example: 130 bytes give one full read of 100 written whole,
                                    // then a read of 30 that stops the loop; an empty blob gives 0
                                    // at once.
                                    while (retval == chunksize)
                                    {
                                        bw.Write(outbyte);
                                        bw.Flush();
                                        startIndex += chunksize;
                                        retval = myReader.GetBytes(0, startIndex, outbyte, 0, chunksize);
                                    }
                                    // Only the bytes from the last read are valid; the rest of the
                                    // buffer is left over from the previous piece.
                                    bw.Write(outbyte, 0, (int)retval);
                                    bw.Flush();
                                    retv = true;
                                }   // end using bw
                            }   // end using fs

                        }   // end if (myReader.Read())
                        else
                        {
                            log.Debug(string.Format("No FileContent found"));
                        }
                    }   // end using (myReader)

                }   // end using (connection try) open connection
            }   // end try

            catch (Exception e)
            {
                log.Error(string.Format("Error getting FileContent from database"), e);
            }   //end catch
            return retv;
        }   // end getFileContentFromDBIntoFile


        /// <summary>
        /// Loads the source file into memory and updates the licence's blob on its own connection;
        /// true only when exactly one row is reported changed.
        /// </summary>
        public static bool storeFileContentInDB(string connectionString, string sourcePath, PLicence plic)
        {
            bool retv = false;
            try
            {
                using (FileStream fs = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        // The file length is cast to int for ReadBytes, and the whole file is held
                        // as one array.
                        byte[] file = br.ReadBytes((int)fs.Length);

                        // open connection
                        using (MySqlConnection connection = new MySqlConnection(connectionString))
                        {

                            MySqlCommand mfrCommand = new MySqlCommand(string.Format(
                          "UPDATE tblPLicence SET FileContent = @BlobFile WHERE idPLicence = {0};",
                          plic.idPLicence), connection);
                            // The content goes in as a typed Blob parameter; only the id is
                            // formatted into the SQL text.
                            MySqlParameter blobParameter = new
                                 MySqlParameter("@BlobFile", MySqlDbType.Blob);
                            mfrCommand.Parameters.Add(blobParameter);
                            blobParameter.Value = file;
                            connection.Open();
                            if (mfrCommand.ExecuteNonQuery() == 1)
                            {
                                retv = true;
                            }
                        }   // end using (connection try) open connection
                    }   // end using (BinaryReader br) 
                }   // end using (FileStream fs) 
            }   // end try
            catch (Exception e)
            {
                log.Error(string.Format("Error storing FileContent in the database"), e);
            }   //end catch
            return retv;
        }   // end storeFileContentInDB


        /// <summary>
        /// Takes the caller's connection and transaction and neither opens, commits nor closes
        /// them, so the update becomes part of the caller's unit of work.
        /// </summary>
        public static bool storeFileContentInDB(MySqlConnection con, MySqlTransaction trans, string sourcePath, PLicence plic)
        {
            bool retv = false;
            try
            {
                using (FileStream fs = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        byte[] file = br.ReadBytes((int)fs.Length);

                        MySqlCommand mfrCommand = new MySqlCommand(string.Format(
                        "UPDATE tblPLicence SET FileContent = @BlobFile WHERE idPLicence = {0};",
                        plic.idPLicence), con);
                        // Attaching the transaction ties this update to the caller's commit or
                        // rollback.
                        mfrCommand.Transaction = trans;
                        MySqlParameter blobParameter = new
                               MySqlParameter("@BlobFile", MySqlDbType.Blob);
                        mfrCommand.Parameters.Add(blobParameter);
                        blobParameter.Value = file;
                        if (mfrCommand.ExecuteNonQuery() == 1)
                        {
                            retv = true;
                        }
                    }   // end using (BinaryReader br) 
                }   // end using (FileStream fs) 
            }   // end try
            catch (Exception e)
            {
                log.Error(string.Format("Error storing FileContent in the database"), e);
            }   //end catch
            return retv;
        }   // end storeFileContentInDB


        /// <summary>
        /// Clears the blob through the shared helper; true only for exactly one affected row.
        /// </summary>
        public static bool clearFileContent(string connectionString, PLicence plic)
        {
            bool retv = false;
            try
            {
                retv = SWUtilMySql.execQuery(connectionString, string.Format(
                    "UPDATE tblPLicence SET FileContent = NULL WHERE idPLicence = {0};",
                    plic.idPLicence)) == 1;
            }   // end try
            catch (Exception e)
            {
                log.Error(string.Format("Error clearing FileContent from database"), e);
            }   //end catch
            return retv;
        }   // end clearFileContent


    }   // end class PLicenceService
}   // end namespace SelvaLix.Domain.Services
