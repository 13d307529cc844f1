/*
 * Gives data access to key-generation configuration records and moves a file between disk and the
 * FileContent column of tblPKeyGenConf. Instance members share one repository connection and cache
 * the full record set on first read; the static helpers open their own connection from a
 * connection string. getFileContentFromDBIntoFile streams the stored bytes into a local file,
 * storeFileContentInDB reads a whole file into memory and writes it as one blob parameter, and
 * clearFileContent sets the column to NULL. Every file method catches and logs exceptions and
 * reports success as a bool.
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
    public class PKeyGenConfService : EntityService<PKeyGenConfRepository, PKeyGenConf>
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
                               System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Filled by MyAggregates from the result of LoadAll on first access.
        /// </summary>
        private PKeyGenConfAggregate _myAggregates;

        public PKeyGenConfService(IDbConnection con)
            : base(new PKeyGenConfRepository(con))
        {
            _myAggregates = null;
        }


        public PKeyGenConfAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    // If LoadAll throws, nothing is cached and the next read retries.
                    _myAggregates = new PKeyGenConfAggregate(LoadAll());
                }
                return _myAggregates;
            }
        }

        public PKeyGenConfAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            PKeyGenConfAggregate retv = null;

            // Lets the finally block close only a connection this call opened; one that was
            // already open is left open.
            bool weOpenedConnection = false;

            try
            {
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    weOpenedConnection = true;
                    this.Repository.Connection.Open();
                }

                retv = new PKeyGenConfAggregate(this.Repository.LoadByQuery(qry, trans));

            }
            catch (Exception e)
            {
                log.Error("Error loading PKeyGenConf by query", e);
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
        /// Returns true only when a row with non-null FileContent exists and its bytes were
        /// written. Any existing target file is deleted first, so when no row is found no file is
        /// left behind.
        /// </summary>
        public static bool getFileContentFromDBIntoFile(string connectionString, string targetFile, PKeyGenConf kgc)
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
                    // The id is formatted into the SQL text; the IS NOT NULL filter makes a NULL
                    // blob behave like a missing row.
                    string selectstr = string.Format("SELECT FileContent FROM tblPKeyGenConf WHERE idKeyGenConf = {0} AND FileContent IS NOT NULL;", kgc.idKeyGenConf);
                    MySqlCommand mfrCommand = new MySqlCommand(selectstr, connection);
                    long startIndex = 0;
                    // The blob is copied in 100-byte pieces through one reused buffer.
                    int chunksize = 100;
                    long retval;
                    byte[] outbyte = new byte[chunksize];
                    connection.Open();
                    // SequentialAccess streams the column instead of buffering the whole row, so
                    // bytes have to be read at rising offsets, as the loop does.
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
                                    // GetBytes returns how many bytes it copied; a full 100 means
                                    // more may follow.
                                    retval = myReader.GetBytes(0, startIndex, outbyte, 0, chunksize);
                                    // Example: a 250-byte blob gives reads of 100 and 100, each
                                    // written whole, then 50, which ends the loop; a 200-byte blob
                                    // ends on a read of 0.
                                    while (retval == chunksize)
                                    {
                                        bw.Write(outbyte);
                                        bw.Flush();
                                        startIndex += chunksize;
                                        retval = myReader.GetBytes(0, startIndex, outbyte, 0, chunksize);
                                    }
                                    // Writes only the bytes of the last read, because the rest of
                                    // the buffer still holds data from the piece before.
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
        /// Reads the whole source file, then updates the row's blob on a new connection; returns
        /// true only when exactly one row is reported changed, so an unknown id gives false.
        /// </summary>
        public static bool storeFileContentInDB(string connectionString, string sourcePath, PKeyGenConf kgc)
        {
            bool retv = false;
            try
            {
                using (FileStream fs = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        // The whole file is held in memory; its length is cast to int for
                        // ReadBytes.
                        byte[] file = br.ReadBytes((int)fs.Length);

                        // open connection
                        using (MySqlConnection connection = new MySqlConnection(connectionString))
                        {

                            MySqlCommand mfrCommand = new MySqlCommand(string.Format(
                          "UPDATE tblPKeyGenConf SET FileContent = @BlobFile WHERE idKeyGenConf = {0};",
                          kgc.idKeyGenConf), connection);
                            // The bytes are sent as a typed Blob parameter rather than inside the
                            // SQL text.
                            MySqlParameter blobParameter = new
                                 MySqlParameter("@BlobFile", MySqlDbType.Blob);
                            mfrCommand.Parameters.Add(blobParameter);
                            blobParameter.Value = file;
                            // The connection is opened only once the command is built, while the
                            // file stream is still open.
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
        /// Does the same update on a connection the caller supplies, which has to be open already
        /// because this method neither opens nor closes it. No transaction is attached to the
        /// command.
        /// </summary>
        public bool storeFileContentInDB(MySqlConnection con, string sourcePath, PKeyGenConf kgc)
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
                                             "UPDATE tblPKeyGenConf SET FileContent = @BlobFile WHERE idKeyGenConf = {0};",
                                             kgc.idKeyGenConf), con);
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
        /// Sets the blob to NULL through the shared helper; true only when the helper reports one
        /// affected row.
        /// </summary>
        public static bool clearFileContent(string connectionString, PKeyGenConf kgc)
        {
            bool retv = false;
            try
            {
                retv = SWUtilMySql.execQuery(connectionString,string.Format(
                    "UPDATE tblPKeyGenConf SET FileContent = NULL WHERE idKeyGenConf = {0};",
                    kgc.idKeyGenConf)) == 1;
            }   // end try
            catch (Exception e)
            {
                log.Error(string.Format("Error clearing FileContent from database"), e);
            }   //end catch
            return retv;
        }   // end clearFileContent

    }   // end class PKeyGenConfService
}   // end namespace SelvaLix.Domain.Services
