/*
 * Brings a MySQL schema up to the newest known schema version. It reads the highest number
 * recorded in tblVersion, then runs, in ascending order, every upgrade step whose threshold is
 * above that number. A single connection, one transaction and one reused MySqlCommand carry every
 * statement, and the helper calls existsField, existsTable, existsConstraint and SetVersion
 * receive that same command. Each step raises a local version counter and records it through
 * SetVersion, so a committed run lets the next run skip the finished steps. Any exception is
 * logged and makes the method return false; a run with no exception commits and returns true.
 */
using System;
using MySql.Data.MySqlClient;

namespace SelvaLix.Impl
{
    public static partial class DatabaseUpdater
    {
        /// <summary>
        /// Returns true only when the version lookup, every needed upgrade step and the final
        /// commit all finish without throwing; otherwise returns false after logging. The
        /// connection string is passed unchanged to MySqlConnection, so its target database is the
        /// one that database() names in the lookup query and the one every step alters.
        /// </summary>
        public static bool CheckDatabaseForEE(string connectionstring)
        {
            // Starts optimistic; only the two catch blocks ever set it to false, so the returned
            // value says whether any exception reached this method.
            bool result = true;

            // The log text says CheckDatabase rather than the method's full name, so searching log
            // output has to use the text exactly as written here.
            log.Debug("DatabaseUpdater.CheckDatabase called...");

            // The outer try covers building and opening the connection, so a malformed connection
            // string or an unreachable server lands in the outer catch with result false and no
            // transaction ever started.
            try
            {
                // The using block disposes the connection on every way out, including after either
                // catch block has run, so no connection stays open after the method returns.
                using (MySqlConnection dbConn = new MySqlConnection(connectionstring))
                {
                    // The connection must be open before BeginTransaction can be called and before
                    // database() in the lookup below has a current schema to report.
                    dbConn.Open();
                    
                    // get config
                    int config = 0;

                    // The version counter keeps 0 unless tblVersion exists and holds a numeric
                    // maximum; 0 is below every step threshold, so a schema with no version
                    // history runs every step from 6.0.2 upward.
                    log.Debug("Looking for tblVersion...");
                    // Restricting information_schema.tables to table_schema = database() ignores a
                    // tblVersion that lives in another schema on the same server. string.Format
                    // only inserts the fixed literal tblVersion, so the query returns one row
                    // naming the table or no row at all.
                    string myQuery = string.Format(@"
SELECT table_name 
FROM information_schema.tables
WHERE table_schema = database() 
    AND table_name = '{0}'", "tblVersion");

                    // Start a local transaction
                    MySqlTransaction dbTrans = dbConn.BeginTransaction();

                    // Enlist the command in the current transaction
                    try
                    {
                        // The command is bound to both the connection and the transaction started
                        // above, and this one object runs every statement in the method, so all of
                        // them are issued under dbTrans. The commit sits inside this using block,
                        // so disposal happens after the commit or when an exception leaves the
                        // block.
                        using (MySqlCommand myCommand = new MySqlCommand(myQuery, dbConn, dbTrans))
                        {
                            // Because the command object is reused, this setting also governs
                            // every later ALTER, bulk UPDATE and helper call that goes through it,
                            // not only the lookup.
                            myCommand.CommandTimeout = 0; //no timeout
                            // ExecuteScalar returns the first column of the first row, or null
                            // when the query matched no row, which is the case where tblVersion
                            // does not exist.
                            object retval = myCommand.ExecuteScalar();
                            // Turning the scalar into a string lets one comparison below handle
                            // both the missing-row case and the found case.
                            string tmp = "";

                            // Mapping null to an empty string keeps the ToLower call below from
                            // dereferencing null when the table is absent.
                            if (retval == null)
                                tmp = "";
                            else
                                tmp = retval.ToString();

                            // The comparison ignores case, so a server reporting the name as
                            // TBLVERSION or tblversion still counts as a match; an empty string or
                            // any other name falls into the else branch and keeps the version at
                            // 0.
                            if (tmp.ToLower() == "tblversion")
                            {
                                // tblVersion exists, get version
                                myQuery = "select max(versionno) from tblVersion";
                                // Only the text changes; the connection, transaction binding and
                                // timeout set earlier stay on the command.
                                myCommand.CommandText = myQuery;

                                // On an existing but empty tblVersion, max() still returns one row
                                // whose value is SQL NULL, which arrives as DBNull.Value rather
                                // than as a C# null.
                                retval = myCommand.ExecuteScalar();

                                // DBNull.Value.ToString() yields an empty string, so both a
                                // missing row and an empty table end up as "". Example: tblVersion
                                // exists with no rows, the scalar is DBNull, tmp becomes "", and
                                // the counter stays 0.
                                if (retval == null)
                                    tmp = "";
                                else
                                    tmp = retval.ToString();

                                // Convert.ToInt32 turns a text such as "60015" into 60015. A value
                                // that is not an integer or exceeds the int range throws, which
                                // reaches the inner catch, rolls back and returns false.
                                if (tmp != "")
                                    config = Convert.ToInt32(tmp);
                            }
                            else
                            {
                                // Reasserts the starting value for the case where tblVersion is
                                // absent, so every step below runs.
                                config = 0;
                            }

                            // check if config smaller than %CURRENTVERSION%
                            // execute all scripts for the next version up to current
                            log.Debug($"Current Database Version is {config}");

                            
                            // Every step follows the same pattern: it runs when the counter is
                            // below its threshold and then sets the counter to that threshold, so
                            // the blocks cascade. Thresholds pair with the labels given to
                            // SetVersion, 60002 with 6.0.2 and 60010 with 6.0.10. Example: a
                            // recorded version of 60007 skips the 60002 through 60005 blocks and
                            // runs 60010 onward, since no step exists between them.
                            if (config < 60002)
                            {
                                // update to version 6.0.2.
                                log.Debug("update to version 6.0.2..");

                                // INSERT ... SELECT FROM dual with the NOT EXISTS filter adds the
                                // supervisor row only when no user already has that username, so
                                // running the step again inserts nothing. The 26 selected values
                                // match the 26 listed columns by position, so adding a column
                                // means adding a value at the same place. CreateKeys receives 1
                                // here, which later makes the 6.0.17 step grant
                                // AllowManualProductActivation to this user.
                                myQuery = @"
INSERT INTO tblUser
				   (Username
				   ,Password
				   ,FirstName
				   ,LastName
				   ,Alias
				   ,eMail
				   ,IsAdministrator
				   ,ViewAndModify
				   ,Tools
				   ,CreateKeys
				   ,Reports
				   ,IsActive
				   ,ChangePassword
				   ,Language
				   ,LastLogin
				   ,GridRowCount
				   ,GridFontSize
				   ,DateFormat
				   ,DisplayFieldsWASRequest
				   ,DisplayFieldsWASActivation
				   ,ReportGenTimeOut
				   ,Created
				   ,CreatedBy
				   ,Modified
				   ,ModifiedBy
				   ,DefaultProject)
			 select
				   'supervisor'
				   ,'30E26236D4CC5CF12A373F45CBB812949A63AC05'
				   ,NULL
				   ,NULL
				   ,NULL
				   ,NULL
				   ,1
				   ,1
				   ,1
				   ,1
				   ,1
				   ,1
				   ,0
				   ,'english'
				   ,NULL
				   ,50
				   ,'8pt'
				   ,'DD/MM/YYYY'
				   ,'100;38;45;47;97;46;85;68;69;39;493;496'
				   ,'39;35;37;36;46;85;70;89'
				   ,NULL
				   ,now()
				   ,'hosting installation'
				   ,now()
				   ,'hosting installation'
				   ,null
				from dual
WHERE NOT EXISTS (SELECT * FROM tblUser 
      WHERE Username='supervisor') 
LIMIT 1 				   
";
                                // The same command now carries the insert; its earlier
                                // version-lookup text is no longer needed.
                                myCommand.CommandText = myQuery;
                                // The affected-row count, 0 or 1 here, is not used; the NOT EXISTS
                                // filter already decides whether the row is written.
                                myCommand.ExecuteNonQuery();

                                // The counter is set before SetVersion so the number recorded
                                // matches the step just completed and later thresholds compare
                                // against it.
                                config = 60002;
                                // SetVersion receives the shared command plus the number, label
                                // and description for this step; every later step ends with the
                                // same pair of lines.
                                SetVersion(myCommand, config, "Upgrade to 6.0.2", "Provide a supervisor account");
                            }

                            // Reached directly when the recorded version is 60002 or, through the
                            // cascade, right after the previous step.
                            if (config < 60003)
                            {
                                // update to version 6.0.3.
                                log.Debug("update to version 6.0.3..");

                                // Keyed on the old column name: once the rename has happened,
                                // Interval no longer exists and the ALTER is skipped, so a
                                // database that already has IntervalValue passes through
                                // unchanged.
                                if (existsField(myCommand, "tblSecuritySettings", "Interval"))
                                {
                                    // CHANGE COLUMN renames and redefines in one statement; MySQL
                                    // applies only the definition written here, a nullable int, so
                                    // column attributes not restated in it are not carried over.
                                    myQuery = "ALTER TABLE `tblSecuritySettings` CHANGE COLUMN `Interval` `IntervalValue` int NULL;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }

                                config = 60003;
                                SetVersion(myCommand, config, "Upgrade to 6.0.3", "Rename Interval to IntervalValue in tblSecuritySettings");
                            }

                            // This step has no existence check; it redefines the columns every
                            // time the recorded version is below 60004.
                            if (config < 60004)
                            {
                                // update to version 6.0.4.
                                log.Debug("update to version 6.0.4..");

                                // Six ALTER statements travel in one command text; the MySQL
                                // connector sends them as a single batch. Created gets the current
                                // time on insert, and Modified is set automatically whenever a row
                                // is updated. The 6.0.19 step issues the same definitions again
                                // for these three tables.
                                myQuery = @"
ALTER TABLE tblLicVal MODIFY COLUMN Created datetime NULL DEFAULT CURRENT_TIMESTAMP;
ALTER TABLE tblLicVal MODIFY COLUMN Modified datetime NULL ON UPDATE CURRENT_TIMESTAMP;

ALTER TABLE tblLVSActivation MODIFY COLUMN Created datetime NULL DEFAULT CURRENT_TIMESTAMP;
ALTER TABLE tblLVSActivation MODIFY COLUMN Modified datetime NULL ON UPDATE CURRENT_TIMESTAMP;

ALTER TABLE tblLicValueSet MODIFY COLUMN Created datetime NULL DEFAULT CURRENT_TIMESTAMP;
ALTER TABLE tblLicValueSet MODIFY COLUMN Modified datetime NULL ON UPDATE CURRENT_TIMESTAMP;
";
                                // Loading the batch into the shared command replaces the previous
                                // step's text.
                                myCommand.CommandText = myQuery;
                                // If any of the six statements fails, the exception reaches the
                                // inner catch and the method returns false.
                                myCommand.ExecuteNonQuery();

                                config = 60004;
                                SetVersion(myCommand, config, "Upgrade to 6.0.4", "In tblLicValueSet, tblLVSActivation and tblLicVal created and modified will be set by the server");
                            }

                            // Adds a single column to tblLicValueSet.
                            if (config < 60005)
                            {
                                // update to version 6.0.5.
                                log.Debug("update to version 6.0.5..");

                                // Negated check: the column is added only when it is missing, so a
                                // database that already has LVState skips the ALTER but still gets
                                // version 60005 recorded.
                                if (!existsField(myCommand, "tblLicValueSet", "LVState"))
                                {
                                    // The column is nullable with no default, so existing rows
                                    // hold NULL in it after the change.
                                    myCommand.CommandText = "ALTER TABLE tblLicValueSet ADD LVState int NULL;";
                                    myCommand.ExecuteNonQuery();
                                }

                                // Recording 60005 lets the next run go straight to the 6.0.10
                                // check.
                                config = 60005;
                                SetVersion(myCommand, config, "Upgrade to 6.0.5", "New field LVState in tblLicValueSet");
                            }
                            
                            // No steps exist for thresholds 60006 through 60009; any recorded
                            // version in that range enters here.
                            if (config < 60010)
                            {
                                // update to version 6.0.10.
                                log.Debug("update to version 6.0.10..");

                                // Guarded add so that a tblUser already carrying the column does
                                // not make the ALTER fail.
                                if (!existsField(myCommand, "tblUser", "AllowManualProductActivation"))
                                {
                                    // MySQL stores boolean as TINYINT(1); with DEFAULT 0, rows
                                    // already present read 0 after the column is added, so no user
                                    // gains the permission here.
                                    myQuery = "ALTER TABLE tblUser ADD AllowManualProductActivation boolean DEFAULT 0;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }

                                // The 6.0.17 step later sets this column to 1 for users whose
                                // CreateKeys is non-zero.
                                config = 60010;
                                SetVersion(myCommand, config, "Upgrade to 6.0.10", "Added field AllowManualProductActivation in tblUser");
                            }

                          

                            // Seven permission columns are added by independent checks, so a table
                            // that already has some of them receives only the missing ones.
                            if (config < 60011)
                            {
                                // update to version 6.0.11.
                                log.Debug("update to version 6.0.11..");

                                // Each check-and-add pair here uses the same shape: check the
                                // column by name, then run a single ALTER with a boolean column
                                // defaulting to 0.
                                if (!existsField(myCommand, "tblUser", "DeactivateLicenseUsage"))
                                {
                                    myQuery = "ALTER TABLE tblUser ADD DeactivateLicenseUsage boolean DEFAULT 0;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }
                                // Independent of the previous check; if DeactivateLicenseUsage
                                // existed but ModifyNotes did not, only this ALTER runs.
                                if (!existsField(myCommand, "tblUser", "ModifyNotes"))
                                {
                                    myQuery = "ALTER TABLE tblUser ADD ModifyNotes boolean DEFAULT 0;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }
                                // Same guarded pattern, adding CreateAddressOrReseller with
                                // default 0.
                                if (!existsField(myCommand, "tblUser", "CreateAddressOrReseller"))
                                {
                                    myQuery = "ALTER TABLE tblUser ADD CreateAddressOrReseller boolean DEFAULT 0;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }
                                // Same guarded pattern for Metrics.
                                if (!existsField(myCommand, "tblUser", "Metrics"))
                                {
                                    myQuery = "ALTER TABLE tblUser ADD Metrics boolean DEFAULT 0;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }
                                // Same guarded pattern for ModifyKey.
                                if (!existsField(myCommand, "tblUser", "ModifyKey"))
                                {
                                    myQuery = "ALTER TABLE tblUser ADD ModifyKey boolean DEFAULT 0;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }
                                // Same guarded pattern for DeleteKeyAddressReseller.
                                if (!existsField(myCommand, "tblUser", "DeleteKeyAddressReseller"))
                                {
                                    myQuery = "ALTER TABLE tblUser ADD DeleteKeyAddressReseller boolean DEFAULT 0;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }
                                // Last of the seven columns; the 6.0.17 step later sets all seven
                                // to 1 for every user.
                                if (!existsField(myCommand, "tblUser", "ModifyLicenseFiles"))
                                {
                                    myQuery = "ALTER TABLE tblUser ADD ModifyLicenseFiles boolean DEFAULT 0;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }

                                // The counter reaches 60011 only after all seven checks have run,
                                // whichever of them actually altered the table.
                                config = 60011;
                                SetVersion(myCommand, config, "Upgrade to 6.0.11", "Added tblUser fields DeactivateLicenseUsage,ModifyNotes,CreateAddressOrReseller,Metrics,ModifyKey");
                            }


                            // Adds one text column for each user.
                            if (config < 60012)
                            {
                                // update to version 6.0.12.
                                log.Debug("update to version 6.0.12..");

                                // Guarded add so that reruns do not fail on an existing column.
                                if (!existsField(myCommand, "tblUser", "Start_TypeOfSearch"))
                                {
                                    // MySQL treats NVARCHAR as VARCHAR in its national character
                                    // set; with DEFAULT NULL, existing rows hold NULL.
                                    myQuery = "ALTER TABLE tblUser ADD Start_TypeOfSearch NVARCHAR(255) DEFAULT NULL;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }

                                config = 60012;
                                SetVersion(myCommand, config, "Upgrade to 6.0.12", "Added tblUser fields Start_TypeOfSearch");
                            }

                            // Adds a flag to notices and a matching flag to users, each with a
                            // one-time fill.
                            if (config < 60013)
                            {
                                // update to version 6.0.13.
                                log.Debug("update to version 6.0.13..");

                                // The fill that follows sits inside the same check, so it runs
                                // only on the run that creates the column and does not reclassify
                                // notices written afterwards.
                                if (!existsField(myCommand, "tblNotice", "IsAutomatedNotice"))
                                {
                                    // Added with default 0, so every existing notice starts
                                    // unflagged before the classification update below.
                                    myQuery = "ALTER TABLE tblNotice ADD IsAutomatedNotice boolean DEFAULT 0;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();

                                    // Marks a notice as automated when its text starts with one of
                                    // the five fixed prefixes, because each pattern ends in %.
                                    // Example: text 'Checked option: X' gives 1, text 'Call
                                    // customer' gives 0. A NULL text makes every LIKE yield NULL,
                                    // and if() then returns 0.
                                    myQuery = @"
UPDATE tblNotice 
SET IsAutomatedNotice = if(text like 'Deactivate license:%'
or text like 'Regular license check (days) changed to%'
or text like 'Maximum Key / ID usage changed from%'
or text like 'Unchecked option:%'
or text like 'Checked option:%', 1, 0);";
                                    // Runs on the same command right after the ALTER, so the new
                                    // column already exists when the update executes.
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }

                                // The user flag is handled separately from the notice flag, so
                                // either column can be added without the other.
                                if (!existsField(myCommand, "tblUser", "AutomatedNotice"))
                                {
                                    myQuery = "ALTER TABLE tblUser ADD AutomatedNotice boolean DEFAULT 0;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();

                                    // Sets the new flag to 0 on every existing user; 6.0.17 later
                                    // sets it to 1 for all users.
                                    myQuery = "UPDATE tblUser SET AutomatedNotice = 0";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }

                                config = 60013;
                                SetVersion(myCommand, config, "Upgrade to 6.0.13", "Added tblNotice::IsAutomatedNotice and tblUser::AutomatedNotice ");
                            }

                            // Adds three address-visibility flags to tblUser, each with its own
                            // guard.
                            if (config < 60014)
                            {
                                // update to version 6.0.14.
                                log.Debug("update to version 6.0.14..");

                                // Guarded add followed by an explicit fill, so the fill only runs
                                // on the run that creates the column.
                                if (!existsField(myCommand, "tblUser", "AllAddresses"))
                                {
                                    myQuery = "ALTER TABLE tblUser ADD AllAddresses boolean DEFAULT 0;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();

                                    // Writes 0 on every existing row.
                                    myQuery = "UPDATE tblUser SET AllAddresses = 0";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }

                                // Same pattern for AddressesWithKey; 6.0.17 later sets this flag
                                // to 1 for all users.
                                if (!existsField(myCommand, "tblUser", "AddressesWithKey"))
                                {
                                    myQuery = "ALTER TABLE tblUser ADD AddressesWithKey boolean DEFAULT 0;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();

                                    // Writes 0 on every existing row.
                                    myQuery = "UPDATE tblUser SET AddressesWithKey = 0";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }

                                // Same pattern for AddressesWithoutKey; 6.0.17 leaves this flag
                                // and AllAddresses untouched.
                                if (!existsField(myCommand, "tblUser", "AddressesWithoutKey"))
                                {
                                    myQuery = "ALTER TABLE tblUser ADD AddressesWithoutKey boolean DEFAULT 0;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();

                                    // Writes 0 on every existing row.
                                    myQuery = "UPDATE tblUser SET AddressesWithoutKey = 0";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }

                                // Recorded once all three checks have run.
                                config = 60014;
                                SetVersion(myCommand, config, "Upgrade to 6.0.14", "Added AllAddresses,AddressesWithKey,AddressesWithoutKey in tblUser");
                            }

                            // Creates and fills a country reference table.
                            if (config < 60015)
                            {
                                // update to version 6.0.15.
                                log.Debug("update to version 6.0.15..");

                                // The table creation and the data load share this check, so the
                                // country rows are inserted only when the table is created and a
                                // rerun adds no duplicates.
                                if (!existsTable(myCommand, "tblGeoLocationData"))
                                {
                                    // Auto-increment key with nullable code, name and coordinates;
                                    // CountryCode holds up to 10 characters, and every code loaded
                                    // below has two.
                                    myQuery = @"
CREATE TABLE tblGeoLocationData (
  idGeoLocationData int(11) NOT NULL AUTO_INCREMENT,
  CountryCode varchar(10) DEFAULT NULL,
  Country varchar(100) DEFAULT NULL,
  Latitude double DEFAULT NULL,
  Longitude double DEFAULT NULL,
  PRIMARY KEY (idGeoLocationData)
)";
                                    // The same shared command carries the CREATE TABLE before the
                                    // data load.
                                    myCommand.CommandText = myQuery;
                                    // The table must exist before the script below runs, which is
                                    // why this execute comes first.
                                    myCommand.ExecuteNonQuery();

                                    // One INSERT per country, ordered by two-letter code. A name
                                    // containing an apostrophe doubles it inside the SQL literal,
                                    // and one row stores NULL for both coordinates, so readers of
                                    // Latitude and Longitude must allow NULL.
                                    string insertData = @"
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Andorra', 42.546245, 1.601554, 'AD');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('United Arab Emirates', 23.424076, 53.847818, 'AE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Afghanistan', 33.93911, 67.709953, 'AF');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Antigua and Barbuda', 17.060816, -61.796428, 'AG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Anguilla', 18.220554, -63.068615, 'AI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Albania', 41.153332, 20.168331, 'AL');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Armenia', 40.069099, 45.038189, 'AM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Netherlands Antilles', 12.226079, -69.060087, 'AN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Angola', -11.202692, 17.873887, 'AO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Antarctica', -75.250973, -0.071389, 'AQ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Argentina', -38.416097, -63.616672, 'AR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('American Samoa', -14.270972, -170.132217, 'AS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Austria', 47.516231, 14.550072, 'AT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Australia', -25.274398, 133.775136, 'AU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Aruba', 12.52111, -69.968338, 'AW');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Azerbaijan', 40.143105, 47.576927, 'AZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bosnia and Herzegovina', 43.915886, 17.679076, 'BA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Barbados', 13.193887, -59.543198, 'BB');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bangladesh', 23.684994, 90.356331, 'BD');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Belgium', 50.503887, 4.469936, 'BE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Burkina Faso', 12.238333, -1.561593, 'BF');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bulgaria', 42.733883, 25.48583, 'BG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bahrain', 25.930414, 50.637772, 'BH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Burundi', -3.373056, 29.918886, 'BI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Benin', 9.30769, 2.315834, 'BJ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bermuda', 32.321384, -64.75737, 'BM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Brunei', 4.535277, 114.727669, 'BN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bolivia', -16.290154, -63.588653, 'BO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Brazil', -14.235004, -51.92528, 'BR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bahamas', 25.03428, -77.39628, 'BS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bhutan', 27.514162, 90.433601, 'BT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bouvet Island', -54.423199, 3.413194, 'BV');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Botswana', -22.328474, 24.684866, 'BW');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Belarus', 53.709807, 27.953389, 'BY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Belize', 17.189877, -88.49765, 'BZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Canada', 56.130366, -106.346771, 'CA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Cocos [Keeling] Islands', -12.164165, 96.870956, 'CC');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Congo [DRC]', -4.038333, 21.758664, 'CD');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Central African Republic', 6.611111, 20.939444, 'CF');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Congo [Republic]', -0.228021, 15.827659, 'CG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Switzerland', 46.818188, 8.227512, 'CH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Côte d''Ivoire', 7.539989, -5.54708, 'CI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Cook Islands', -21.236736, -159.777671, 'CK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Chile', -35.675147, -71.542969, 'CL');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Cameroon', 7.369722, 12.354722, 'CM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('China', 35.86166, 104.195397, 'CN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Colombia', 4.570868, -74.297333, 'CO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Costa Rica', 9.748917, -83.753428, 'CR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Cuba', 21.521757, -77.781167, 'CU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Cape Verde', 16.002082, -24.013197, 'CV');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Christmas Island', -10.447525, 105.690449, 'CX');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Cyprus', 35.126413, 33.429859, 'CY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Czech Republic', 49.817492, 15.472962, 'CZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Germany', 51.165691, 10.451526, 'DE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Djibouti', 11.825138, 42.590275, 'DJ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Denmark', 56.26392, 9.501785, 'DK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Dominica', 15.414999, -61.370976, 'DM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Dominican Republic', 18.735693, -70.162651, 'DO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Algeria', 28.033886, 1.659626, 'DZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Ecuador', -1.831239, -78.183406, 'EC');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Estonia', 58.595272, 25.013607, 'EE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Egypt', 26.820553, 30.802498, 'EG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Western Sahara', 24.215527, -12.885834, 'EH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Eritrea', 15.179384, 39.782334, 'ER');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Spain', 40.463667, -3.74922, 'ES');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Ethiopia', 9.145, 40.489673, 'ET');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Finland', 61.92411, 25.748151, 'FI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Fiji', -16.578193, 179.414413, 'FJ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Falkland Islands [Islas Malvinas]', -51.796253, -59.523613, 'FK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Micronesia', 7.425554, 150.550812, 'FM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Faroe Islands', 61.892635, -6.911806, 'FO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('France', 46.227638, 2.213749, 'FR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Gabon', -0.803689, 11.609444, 'GA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('United Kingdom', 55.378051, -3.435973, 'GB');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Grenada', 12.262776, -61.604171, 'GD');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Georgia', 42.315407, 43.356892, 'GE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('French Guiana', 3.933889, -53.125782, 'GF');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Guernsey', 49.465691, -2.585278, 'GG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Ghana', 7.946527, -1.023194, 'GH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Gibraltar', 36.137741, -5.345374, 'GI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Greenland', 71.706936, -42.604303, 'GL');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Gambia', 13.443182, -15.310139, 'GM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Guinea', 9.945587, -9.696645, 'GN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Guadeloupe', 16.995971, -62.067641, 'GP');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Equatorial Guinea', 1.650801, 10.267895, 'GQ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Greece', 39.074208, 21.824312, 'GR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('South Georgia and the South Sandwich Islands', -54.429579, -36.587909, 'GS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Guatemala', 15.783471, -90.230759, 'GT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Guam', 13.444304, 144.793731, 'GU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Guinea-Bissau', 11.803749, -15.180413, 'GW');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Guyana', 4.860416, -58.93018, 'GY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Gaza Strip', 31.354676, 34.308825, 'GZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Hong Kong', 22.396428, 114.109497, 'HK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Heard Island and McDonald Islands', -53.08181, 73.504158, 'HM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Honduras', 15.199999, -86.241905, 'HN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Croatia', 45.1, 15.2, 'HR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Haiti', 18.971187, -72.285215, 'HT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Hungary', 47.162494, 19.503304, 'HU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Indonesia', -0.789275, 113.921327, 'ID');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Ireland', 53.41291, -8.24389, 'IE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Israel', 31.046051, 34.851612, 'IL');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Isle of Man', 54.236107, -4.548056, 'IM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('India', 20.593684, 78.96288, 'IN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('British Indian Ocean Territory', -6.343194, 71.876519, 'IO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Iraq', 33.223191, 43.679291, 'IQ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Iran', 32.427908, 53.688046, 'IR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Iceland', 64.963051, -19.020835, 'IS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Italy', 41.87194, 12.56738, 'IT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Jersey', 49.214439, -2.13125, 'JE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Jamaica', 18.109581, -77.297508, 'JM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Jordan', 30.585164, 36.238414, 'JO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Japan', 36.204824, 138.252924, 'JP');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Kenya', -0.023559, 37.906193, 'KE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Kyrgyzstan', 41.20438, 74.766098, 'KG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Cambodia', 12.565679, 104.990963, 'KH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Kiribati', -3.370417, -168.734039, 'KI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Comoros', -11.875001, 43.872219, 'KM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Saint Kitts and Nevis', 17.357822, -62.782998, 'KN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('North Korea', 40.339852, 127.510093, 'KP');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('South Korea', 35.907757, 127.766922, 'KR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Kuwait', 29.31166, 47.481766, 'KW');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Cayman Islands', 19.513469, -80.566956, 'KY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Kazakhstan', 48.019573, 66.923684, 'KZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Laos', 19.85627, 102.495496, 'LA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Lebanon', 33.854721, 35.862285, 'LB');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Saint Lucia', 13.909444, -60.978893, 'LC');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Liechtenstein', 47.166, 9.555373, 'LI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Sri Lanka', 7.873054, 80.771797, 'LK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Liberia', 6.428055, -9.429499, 'LR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Lesotho', -29.609988, 28.233608, 'LS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Lithuania', 55.169438, 23.881275, 'LT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Luxembourg', 49.815273, 6.129583, 'LU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Latvia', 56.879635, 24.603189, 'LV');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Libya', 26.3351, 17.228331, 'LY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Morocco', 31.791702, -7.09262, 'MA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Monaco', 43.750298, 7.412841, 'MC');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Moldova', 47.411631, 28.369885, 'MD');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Montenegro', 42.708678, 19.37439, 'ME');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Madagascar', -18.766947, 46.869107, 'MG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Marshall Islands', 7.131474, 171.184478, 'MH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Macedonia [FYROM]', 41.608635, 21.745275, 'MK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Mali', 17.570692, -3.996166, 'ML');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Myanmar [Burma]', 21.913965, 95.956223, 'MM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Mongolia', 46.862496, 103.846656, 'MN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Macau', 22.198745, 113.543873, 'MO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Northern Mariana Islands', 17.33083, 145.38469, 'MP');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Martinique', 14.641528, -61.024174, 'MQ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Mauritania', 21.00789, -10.940835, 'MR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Montserrat', 16.742498, -62.187366, 'MS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Malta', 35.937496, 14.375416, 'MT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Mauritius', -20.348404, 57.552152, 'MU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Maldives', 3.202778, 73.22068, 'MV');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Malawi', -13.254308, 34.301525, 'MW');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Mexico', 23.634501, -102.552784, 'MX');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Malaysia', 4.210484, 101.975766, 'MY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Mozambique', -18.665695, 35.529562, 'MZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Namibia', -22.95764, 18.49041, 'NA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('New Caledonia', -20.904305, 165.618042, 'NC');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Niger', 17.607789, 8.081666, 'NE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Norfolk Island', -29.040835, 167.954712, 'NF');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Nigeria', 9.081999, 8.675277, 'NG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Nicaragua', 12.865416, -85.207229, 'NI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Netherlands', 52.132633, 5.291266, 'NL');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Norway', 60.472024, 8.468946, 'NO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Nepal', 28.394857, 84.124008, 'NP');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Nauru', -0.522778, 166.931503, 'NR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Niue', -19.054445, -169.867233, 'NU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('New Zealand', -40.900557, 174.885971, 'NZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Oman', 21.512583, 55.923255, 'OM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Panama', 8.537981, -80.782127, 'PA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Peru', -9.189967, -75.015152, 'PE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('French Polynesia', -17.679742, -149.406843, 'PF');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Papua New Guinea', -6.314993, 143.95555, 'PG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Philippines', 12.879721, 121.774017, 'PH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Pakistan', 30.375321, 69.345116, 'PK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Poland', 51.919438, 19.145136, 'PL');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Saint Pierre and Miquelon', 46.941936, -56.27111, 'PM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Pitcairn Islands', -24.703615, -127.439308, 'PN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Puerto Rico', 18.220833, -66.590149, 'PR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Palestinian Territories', 31.952162, 35.233154, 'PS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Portugal', 39.399872, -8.224454, 'PT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Palau', 7.51498, 134.58252, 'PW');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Paraguay', -23.442503, -58.443832, 'PY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Qatar', 25.354826, 51.183884, 'QA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Réunion', -21.115141, 55.536384, 'RE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Romania', 45.943161, 24.96676, 'RO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Serbia', 44.016521, 21.005859, 'RS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Russia', 61.52401, 105.318756, 'RU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Rwanda', -1.940278, 29.873888, 'RW');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Saudi Arabia', 23.885942, 45.079162, 'SA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Solomon Islands', -9.64571, 160.156194, 'SB');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Seychelles', -4.679574, 55.491977, 'SC');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Sudan', 12.862807, 30.217636, 'SD');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Sweden', 60.128161, 18.643501, 'SE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Singapore', 1.352083, 103.819836, 'SG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Saint Helena', -24.143474, -10.030696, 'SH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Slovenia', 46.151241, 14.995463, 'SI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Svalbard and Jan Mayen', 77.553604, 23.670272, 'SJ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Slovakia', 48.669026, 19.699024, 'SK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Sierra Leone', 8.460555, -11.779889, 'SL');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('San Marino', 43.94236, 12.457777, 'SM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Senegal', 14.497401, -14.452362, 'SN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Somalia', 5.152149, 46.199616, 'SO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Suriname', 3.919305, -56.027783, 'SR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('São Tomé and Príncipe', 0.18636, 6.613081, 'ST');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('El Salvador', 13.794185, -88.89653, 'SV');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Syria', 34.802075, 38.996815, 'SY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Swaziland', -26.522503, 31.465866, 'SZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Turks and Caicos Islands', 21.694025, -71.797928, 'TC');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Chad', 15.454166, 18.732207, 'TD');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('French Southern Territories', -49.280366, 69.348557, 'TF');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Togo', 8.619543, 0.824782, 'TG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Thailand', 15.870032, 100.992541, 'TH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Tajikistan', 38.861034, 71.276093, 'TJ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Tokelau', -8.967363, -171.855881, 'TK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Timor-Leste', -8.874217, 125.727539, 'TL');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Turkmenistan', 38.969719, 59.556278, 'TM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Tunisia', 33.886917, 9.537499, 'TN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Tonga', -21.178986, -175.198242, 'TO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Turkey', 38.963745, 35.243322, 'TR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Trinidad and Tobago', 10.691803, -61.222503, 'TT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Tuvalu', -7.109535, 177.64933, 'TV');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Taiwan', 23.69781, 120.960515, 'TW');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Tanzania', -6.369028, 34.888822, 'TZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Ukraine', 48.379433, 31.16558, 'UA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Uganda', 1.373333, 32.290275, 'UG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('U.S. Minor Outlying Islands', null, null, 'UM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('United States', 37.09024, -95.712891, 'US');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Uruguay', -32.522779, -55.765835, 'UY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Uzbekistan', 41.377491, 64.585262, 'UZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Vatican City', 41.902916, 12.453389, 'VA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Saint Vincent and the Grenadines', 12.984305, -61.287228, 'VC');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Venezuela', 6.42375, -66.58973, 'VE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('British Virgin Islands', 18.420695, -64.639968, 'VG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('U.S. Virgin Islands', 18.335765, -64.896335, 'VI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Vietnam', 14.058324, 108.277199, 'VN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Vanuatu', -15.376706, 166.959158, 'VU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Wallis and Futuna', -13.768752, -177.156097, 'WF');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Samoa', -13.759029, -172.104629, 'WS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Kosovo', 42.602636, 20.902977, 'XK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Yemen', 15.552727, 48.516388, 'YE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Mayotte', -12.8275, 45.166244, 'YT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('South Africa', -30.559482, 22.937506, 'ZA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Zambia', -13.133897, 27.849332, 'ZM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Zimbabwe', -19.015438, 29.154857, 'ZW');";
                                    // MySqlScript splits the text at its ';' delimiter and
                                    // executes each INSERT in turn; it is built from the
                                    // connection alone, unlike the shared command that carries the
                                    // transaction.
                                    MySqlScript createData = new MySqlScript(dbConn, insertData);
                                    // A failing INSERT throws out of Execute, reaching the inner
                                    // catch and making the method return false.
                                    createData.Execute();
                                }

                                // Recorded whether or not the table was created on this run.
                                config = 60015;
                                SetVersion(myCommand, config, "Upgrade to 6.0.15", "Added table tblGeoLocationData");
                            }

                            // Adds a per-user theme setting.
                            if (config < 60016)
                            {
                                // update to version 6.0.16.
                                log.Debug("update to version 6.0.16..");

                                // Guarded add followed by a fill, both only on the run that
                                // creates the column.
                                if (!existsField(myCommand, "tblUser", "UserTheme"))
                                {
                                    // VARCHAR(255) with the default 'Material', so rows inserted
                                    // later without a theme receive that value too.
                                    myQuery = "ALTER TABLE tblUser ADD UserTheme VARCHAR(255) DEFAULT 'Material';";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();

                                    // Sets every existing user to 'Material'.
                                    myQuery = "UPDATE tblUser SET UserTheme = 'Material'";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }

                                // 6.0.17 writes the same theme value again for every user.
                                config = 60016;
                                SetVersion(myCommand, config, "Upgrade to 6.0.16", "Added UserTheme in tblUser");
                            }

                            // Assigns permission values to every user, relying on columns added by
                            // earlier steps.
                            if (config < 60017)
                            {
                                // update to version 6.0.17.
                                log.Debug("update to version 6.0.17..");

                                // No WHERE clause: every user, including the supervisor, gets
                                // these seven permissions plus AutomatedNotice and
                                // AddressesWithKey set to 1 and the theme 'Material', overwriting
                                // earlier values. The columns exist because the steps that add
                                // them have lower thresholds and have already run in this pass or
                                // an earlier one.
                                myQuery = @"
UPDATE tblUser 
SET 
DeactivateLicenseUsage = 1,
ModifyNotes = 1,
CreateAddressOrReseller = 1,
Metrics = 1,
ModifyKey = 1,
DeleteKeyAddressReseller = 1,
ModifyLicenseFiles = 1,
AutomatedNotice = 1,
AddressesWithKey = 1,
UserTheme = 'Material';";
                                // Loaded onto the shared command and executed immediately, before
                                // the conditional grant below.
                                myCommand.CommandText = myQuery;
                                // The affected-row count is ignored; an empty tblUser simply
                                // updates nothing.
                                myCommand.ExecuteNonQuery();

                                // ifnull maps a NULL CreateKeys to 0, so only users with a
                                // non-zero CreateKeys gain the permission. Example: CreateKeys 1
                                // gives 1; CreateKeys 0 or NULL keeps the existing value, which is
                                // 0 for rows that existed when 6.0.10 added the column.
                                myQuery = @"
UPDATE tblUser 
SET AllowManualProductActivation = 1 
WHERE ifnull(CreateKeys, 0) <> 0;";
                                // Runs after the bulk update above; the two statements touch
                                // different columns, so their order does not change the result.
                                myCommand.CommandText = myQuery;
                                // The supervisor row inserted by 6.0.2 has CreateKeys 1, so it is
                                // among the rows updated here.
                                myCommand.ExecuteNonQuery();

                                // Recorded after both updates have run.
                                config = 60017;
                                SetVersion(myCommand, config, "Upgrade to 6.0.17", "Set defaults for user permissions");
                            }

                            // Adds password-age tracking for users and a company-wide expiry
                            // setting.
                            if (config < 60018)
                            {
                                // update to version 6.0.18.
                                log.Debug("update to version 6.0.18..");

                                // Guarded add; the DATE column has no default, so existing users
                                // hold NULL until something writes a date.
                                if (!existsField(myCommand, "tblUser", "PasswordUpdatedDate"))
                                {
                                    // Plain DATE with no time part.
                                    myQuery = "ALTER TABLE tblUser ADD PasswordUpdatedDate DATE;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }

                                // The company setting is added and filled in the same guard, so
                                // the fill runs only once.
                                if (!existsField(myCommand, "tblCompanyInformation", "PasswordExpiryPeriod"))
                                {
                                    // Integer column defaulting to 45 for rows inserted later.
                                    myQuery = "ALTER TABLE tblCompanyInformation ADD PasswordExpiryPeriod integer DEFAULT 45;";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();

                                    // Writes 45 on every existing company row.
                                    myQuery = "UPDATE tblCompanyInformation SET PasswordExpiryPeriod = 45";
                                    myCommand.CommandText = myQuery;
                                    myCommand.ExecuteNonQuery();
                                }

                                // Recorded once both checks have run.
                                config = 60018;
                                SetVersion(myCommand, config, "Upgrade to 6.0.18", "Added tblUser::PasswordUpdatedDate and tblCompanyInformation::PasswordExpiryPeriod ");
                            }

                            // Moves Created and Modified maintenance to the server for many
                            // tables.
                            if (config < 60019)
                            {
                                // update to version 6.0.19.
                                log.Debug("update to version 6.0.19..");

                                // created defaults to the current timestamp,
                                // modified is set to the current timestamp on update
                                myCommand.CommandText = "ALTER TABLE tblWASRequest MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
                                // These ALTERs have no existence checks, so every table listed
                                // must already have the named columns; one missing column throws
                                // and ends the whole run with false.
                                myCommand.ExecuteNonQuery();
                                // ON UPDATE sets Modified whenever a row changes; inserts leave it
                                // at its default.
                                myCommand.CommandText = "ALTER TABLE tblWASRequest MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
                                myCommand.ExecuteNonQuery();

                                // Same two-statement pattern for tblWASActivation.
                                myCommand.CommandText = "ALTER TABLE tblWASActivation MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
                                // Executes the Created change before the Modified change for this
                                // table.
                                myCommand.ExecuteNonQuery();
                                // Modified definition for tblWASActivation.
                                myCommand.CommandText = "ALTER TABLE tblWASActivation MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
                                // Executes the Modified change.
                                myCommand.ExecuteNonQuery();

                                // Same pattern for tblAnswer.
                                myCommand.CommandText = "ALTER TABLE tblAnswer MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
                                // Executes the Created change.
                                myCommand.ExecuteNonQuery();
                                // Modified definition for tblAnswer.
                                myCommand.CommandText = "ALTER TABLE tblAnswer MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
                                // Executes the Modified change.
                                myCommand.ExecuteNonQuery();

                                // Same pattern for tblCustomerInfo.
                                myCommand.CommandText = "ALTER TABLE tblCustomerInfo MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
                                // Executes the Created change.
                                myCommand.ExecuteNonQuery();
                                // Modified definition for tblCustomerInfo.
                                myCommand.CommandText = "ALTER TABLE tblCustomerInfo MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
                                // Executes the Modified change.
                                myCommand.ExecuteNonQuery();

                                // Same pattern for tblInstcode.
                                myCommand.CommandText = "ALTER TABLE tblInstcode MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
                                // Executes the Created change.
                                myCommand.ExecuteNonQuery();
                                // Modified definition for tblInstcode.
                                myCommand.CommandText = "ALTER TABLE tblInstcode MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
                                // Executes the Modified change.
                                myCommand.ExecuteNonQuery();

                                // Same pattern for tblToAcknowledge, the table that later gains
                                // RollbackScript.
                                myCommand.CommandText = "ALTER TABLE tblToAcknowledge MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
                                // Executes the Created change.
                                myCommand.ExecuteNonQuery();
                                // Modified definition for tblToAcknowledge.
                                myCommand.CommandText = "ALTER TABLE tblToAcknowledge MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
                                // Executes the Modified change.
                                myCommand.ExecuteNonQuery();

                                // tblLicVal already received comparable definitions in 6.0.4;
                                // running MODIFY again leaves each column as DATETIME with the
                                // same behaviour.
                                myCommand.CommandText = "ALTER TABLE tblLicVal MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
                                // Executes the Created change.
                                myCommand.ExecuteNonQuery();
                                // Modified definition for tblLicVal.
                                myCommand.CommandText = "ALTER TABLE tblLicVal MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
                                // Executes the Modified change.
                                myCommand.ExecuteNonQuery();

                                // Also handled in 6.0.4; redefined here the same way.
                                myCommand.CommandText = "ALTER TABLE tblLicValueSet MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
                                // Executes the Created change.
                                myCommand.ExecuteNonQuery();
                                // Modified definition for tblLicValueSet.
                                myCommand.CommandText = "ALTER TABLE tblLicValueSet MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
                                // Executes the Modified change.
                                myCommand.ExecuteNonQuery();

                                // Also handled in 6.0.4; redefined here the same way.
                                myCommand.CommandText = "ALTER TABLE tblLVSActivation MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
                                // Executes the Created change.
                                myCommand.ExecuteNonQuery();
                                // Modified definition for tblLVSActivation.
                                myCommand.CommandText = "ALTER TABLE tblLVSActivation MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
                                // Executes the Modified change.
                                myCommand.ExecuteNonQuery();

                                // Same pattern for tblNotice.
                                myCommand.CommandText = "ALTER TABLE tblNotice MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
                                // Executes the Created change.
                                myCommand.ExecuteNonQuery();
                                // Modified definition for tblNotice.
                                myCommand.CommandText = "ALTER TABLE tblNotice MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
                                // Executes the Modified change.
                                myCommand.ExecuteNonQuery();

                                // Same pattern for tblSecuritySettings.
                                myCommand.CommandText = "ALTER TABLE tblSecuritySettings MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
                                // Executes the Created change.
                                myCommand.ExecuteNonQuery();
                                // Modified definition for tblSecuritySettings.
                                myCommand.CommandText = "ALTER TABLE tblSecuritySettings MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
                                // Executes the Modified change.
                                myCommand.ExecuteNonQuery();

                                // The three tblMData tables get only a Created default; their
                                // Modified columns, if any, are left as they are.
                                myCommand.CommandText = "ALTER TABLE tblMData MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
                                // Executes the change for tblMData.
                                myCommand.ExecuteNonQuery();

                                // Created default for tblMDataHead.
                                myCommand.CommandText = "ALTER TABLE tblMDataHead MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
                                // Executes the change for tblMDataHead.
                                myCommand.ExecuteNonQuery();

                                // Created default for tblMDataSection.
                                myCommand.CommandText = "ALTER TABLE tblMDataSection MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
                                // Executes the change for tblMDataSection.
                                myCommand.ExecuteNonQuery();

                                // Reached only if every ALTER above succeeded.
                                config = 60019;
                                SetVersion(myCommand, config, "Upgrade to 6.0.19", "Fill Created and Modified by MySql");
                            }

                           
                            // Adds columns, two new tables and the foreign keys that connect them.
                            if (config < 60020)
                            {
                                // update to version 6.0.20.
                                log.Debug("update to version 6.0.20..");

                                // Guarded add of an unbounded TEXT column; existing rows hold
                                // NULL.
                                if (!existsField(myCommand, "tblToAcknowledge", "RollbackScript"))
                                {
                                    myCommand.CommandText = "ALTER TABLE tblToAcknowledge ADD RollbackScript TEXT;";
                                    myCommand.ExecuteNonQuery();
                                }

                                // Guarded add; existing requests hold NULL in Hosttype.
                                if (!existsField(myCommand, "tblWASRequest", "Hosttype"))
                                {
                                    myCommand.CommandText = "ALTER TABLE tblWASRequest ADD Hosttype INTEGER;";
                                    myCommand.ExecuteNonQuery();
                                }
                                // The copy from tblHistory sits inside the same guard, so it runs
                                // only on the run that creates the column.
                                if (!existsField(myCommand, "tblWASRequest", "NextCheckLicence"))
                                {
                                    myCommand.CommandText = "ALTER TABLE tblWASRequest ADD NextCheckLicence DATETIME;";
                                    myCommand.ExecuteNonQuery();

                                    // Copies the next check date from each request's history row.
                                    // NULL history values are replaced by a placeholder date that
                                    // does not pass the greater-than comparison, so only rows with
                                    // a real date after the bound are copied and the rest keep
                                    // NULL.
                                    myCommand.CommandText = @"
UPDATE tblWASRequest r
INNER JOIN tblHistory h on h.idxWASRequest = r.idWASRequest
SET r.NextCheckLicence = h.NextCheckLicence
WHERE ifnull(h.NextCheckLicence, '1900-01-01') > '1900-01-02'";
                                    // Requests with no matching history row are not touched by the
                                    // inner join.
                                    myCommand.ExecuteNonQuery();
                                }

                                // The slot table must exist before the link table's foreign key to
                                // it is added further down.
                                if (!existsTable(myCommand, "tblWASActivationSlot"))
                                {
                                    // Creates the slot table with a named auto-increment primary
                                    // key; Created and Modified are maintained by the server as
                                    // set up for other tables in 6.0.19.
                                    myCommand.CommandText = @"
CREATE TABLE tblWASActivationSlot (
    idWASActivationSlot INTEGER NOT NULL AUTO_INCREMENT,
    idxWASActivation INTEGER,
    idxRequestForInstcodes INTEGER,
    idxRequestOfLastActivation INTEGER,
    idxRequestOfLastReactivation INTEGER,
    idxRequestOfLastDeactivation INTEGER,
    Hostname VARCHAR(255),
    Hosttype INTEGER,
    ReactRecogType VARCHAR(50),
    NoOfActivations INTEGER,
    NoOfReactivations INTEGER,
    Active TINYINT(1),
    Created DATETIME DEFAULT CURRENT_TIMESTAMP,
    CreatedBy VARCHAR(40),
    Modified DATETIME ON UPDATE CURRENT_TIMESTAMP,
    ModifiedBy VARCHAR(40),
    CONSTRAINT PK_tblWASActivationSlot PRIMARY KEY (idWASActivationSlot)
);";
                                    // Executes the CREATE TABLE only when the slot table is
                                    // missing.
                                    myCommand.ExecuteNonQuery();
                                }

                                // Created after the slot table so that all three tables it
                                // references exist.
                                if (!existsTable(myCommand, "tblWASRequestActivationLink"))
                                {
                                    // The link table holds three nullable integer references and
                                    // its own named primary key.
                                    myCommand.CommandText = @"
CREATE TABLE tblWASRequestActivationLink (
    idWASRequestActivationLink INTEGER NOT NULL AUTO_INCREMENT,
    idxWASRequest INTEGER,
    idxWASActivation INTEGER,
    idxWASActivationSlot INTEGER,
    CONSTRAINT PK_tblWASRequestActivationLink PRIMARY KEY (idWASRequestActivationLink)
);";
                                    // Executes the CREATE TABLE only when the link table is
                                    // missing.
                                    myCommand.ExecuteNonQuery();
                                }

                                // ------------------------------------
                                // create the links between the tables
                                // ------------------------------------

                                if (!existsConstraint(myCommand, "tblWASActivation_tblWASActivationSlot"))
                                {
                                    // Each foreign key is added only when no constraint of that
                                    // name is found, so a rerun skips ones already present;
                                    // existing non-NULL values in the column must match a
                                    // referenced key or the ALTER fails.
                                    myCommand.CommandText = @"
ALTER TABLE tblWASActivationSlot ADD CONSTRAINT tblWASActivation_tblWASActivationSlot 
    FOREIGN KEY (idxWASActivation) REFERENCES tblWASActivation (idWASActivation);";
                                    // Executes the first slot-to-activation foreign key.
                                    myCommand.ExecuteNonQuery();
                                }

                                // slot - request
                                if (!existsConstraint(myCommand, "tblWASRequest_tblWASActivationSlotForInstcodes"))
                                {
                                    // Four separate foreign keys tie different slot columns to
                                    // tblWASRequest, each with a distinct constraint name so each
                                    // can be checked on its own.
                                    myCommand.CommandText = @"
ALTER TABLE tblWASActivationSlot ADD CONSTRAINT tblWASRequest_tblWASActivationSlotForInstcodes 
    FOREIGN KEY (idxRequestForInstcodes) REFERENCES tblWASRequest (idWASRequest);";
                                    // Executes the instcode-request key.
                                    myCommand.ExecuteNonQuery();
                                }
                                // Constraint for the last-activation request column.
                                if (!existsConstraint(myCommand, "tblWASRequest_tblWASActivationSlotLastActivation"))
                                {
                                    // References tblWASRequest through idxRequestOfLastActivation.
                                    myCommand.CommandText = @"
ALTER TABLE tblWASActivationSlot ADD CONSTRAINT tblWASRequest_tblWASActivationSlotLastActivation 
    FOREIGN KEY (idxRequestOfLastActivation) REFERENCES tblWASRequest (idWASRequest);";
                                    // Executes the last-activation key.
                                    myCommand.ExecuteNonQuery();
                                }
                                // Constraint for the last-reactivation request column.
                                if (!existsConstraint(myCommand, "tblWASRequest_tblWASActivationSlotLastReactivation"))
                                {
                                    // References tblWASRequest through
                                    // idxRequestOfLastReactivation.
                                    myCommand.CommandText = @"
ALTER TABLE tblWASActivationSlot ADD CONSTRAINT tblWASRequest_tblWASActivationSlotLastReactivation 
    FOREIGN KEY (idxRequestOfLastReactivation) REFERENCES tblWASRequest (idWASRequest);";
                                    // Executes the last-reactivation key.
                                    myCommand.ExecuteNonQuery();
                                }
                                // Constraint for the last-deactivation request column.
                                if (!existsConstraint(myCommand, "tblWASRequest_tblWASActivationSlotLastDeactivation"))
                                {
                                    // References tblWASRequest through
                                    // idxRequestOfLastDeactivation.
                                    myCommand.CommandText = @"
ALTER TABLE tblWASActivationSlot ADD CONSTRAINT tblWASRequest_tblWASActivationSlotLastDeactivation 
    FOREIGN KEY (idxRequestOfLastDeactivation) REFERENCES tblWASRequest (idWASRequest);";
                                    // Executes the last-deactivation key.
                                    myCommand.ExecuteNonQuery();
                                }

                                // request - activation link - slot
                                if (!existsConstraint(myCommand, "tblWASRequest_tblWASRequestActivationLink"))
                                {
                                    // Links each row of the link table to its request.
                                    myCommand.CommandText = @"
ALTER TABLE tblWASRequestActivationLink ADD CONSTRAINT tblWASRequest_tblWASRequestActivationLink 
    FOREIGN KEY (idxWASRequest) REFERENCES tblWASRequest (idWASRequest);";
                                    // Executes the link-to-request key.
                                    myCommand.ExecuteNonQuery();
                                }
                                // Constraint from the link table to tblWASActivation.
                                if (!existsConstraint(myCommand, "tblWASActivation_tblWASRequestActivationLink"))
                                {
                                    // References tblWASActivation through idxWASActivation.
                                    myCommand.CommandText = @"
ALTER TABLE tblWASRequestActivationLink ADD CONSTRAINT tblWASActivation_tblWASRequestActivationLink 
    FOREIGN KEY (idxWASActivation) REFERENCES tblWASActivation (idWASActivation);";
                                    // Executes the link-to-activation key.
                                    myCommand.ExecuteNonQuery();
                                }
                                // Constraint from the link table to the slot table created in this
                                // same step.
                                if (!existsConstraint(myCommand, "tblWASActivationSlot_tblWASRequestActivationLink"))
                                {
                                    // Depends on tblWASActivationSlot existing, which the table
                                    // creation above ensures.
                                    myCommand.CommandText = @"
ALTER TABLE tblWASRequestActivationLink ADD CONSTRAINT tblWASActivationSlot_tblWASRequestActivationLink 
    FOREIGN KEY (idxWASActivationSlot) REFERENCES tblWASActivationSlot (idWASActivationSlot);";
                                    // Executes the last of the eight foreign keys.
                                    myCommand.ExecuteNonQuery();
                                }

                                // Recorded only after all tables and constraints are in place.
                                config = 60020;
                                // The description text is stored as given through SetVersion.
                                SetVersion(myCommand, config, "Upgrade to 6.0.20", "No Logic with WASActivationSlot");
                            }

                            // Adds a tag column and replaces NULLs in several flag columns with 0.
                            if (config < 60021)
                            {
                                // update to version 6.0.21.
                                log.Debug("update to version 6.0.21..");

                                // Guarded add; existing activations hold NULL in InternalTag.
                                if (!existsField(myCommand, "tblWASActivation", "InternalTag"))
                                {
                                    // Plain nullable integer with no default.
                                    myCommand.CommandText = "ALTER TABLE tblWASActivation ADD InternalTag INTEGER;";
                                    myCommand.ExecuteNonQuery();
                                }

                                // Each of these updates touches only rows holding NULL, so rows
                                // already 0 or 1 keep their value and rerunning changes nothing.
                                myCommand.CommandText = "UPDATE tblWASActivation SET IsLocked = 0 where IsLocked IS NULL;";
                                myCommand.ExecuteNonQuery();
                                // Same NULL-to-0 replacement for IsReactivation on requests.
                                myCommand.CommandText = "UPDATE tblWASRequest SET IsReactivation = 0 where IsReactivation IS NULL;";
                                myCommand.ExecuteNonQuery();
                                // Same replacement for IsAbused on activations.
                                myCommand.CommandText = "UPDATE tblWASActivation SET IsAbused = 0 where IsAbused IS NULL;";
                                myCommand.ExecuteNonQuery();
                                // Same replacement for Downloaded on requests.
                                myCommand.CommandText = "UPDATE tblWASRequest SET Downloaded = 0 where Downloaded IS NULL;";
                                myCommand.ExecuteNonQuery();
                                // Same replacement for Uploaded on requests.
                                myCommand.CommandText = "UPDATE tblWASRequest SET Uploaded = 0 where Uploaded IS NULL;";
                                myCommand.ExecuteNonQuery();

                                // 60021 is the highest threshold, so a database recorded at this
                                // value runs none of the steps above.
                                config = 60021;
                                SetVersion(myCommand, config, "Upgrade to 6.0.21", "Prepare all WASActivations to have its slots added");
                            }

                            // After the cascade the counter is at 60021 whenever no step threw, so
                            // this branch logs the finished state.
                            if (config >= 60021)
                            {
                                // Logged both for a database that was already current and for one
                                // just upgraded.
                                log.Debug("database is up to date (for EE)");
                            }

                            // Reached only when no statement threw; committing here makes the
                            // recorded versions and data changes visible, and a commit failure
                            // reaches the inner catch.
                            dbTrans.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rollback transaction 
                        dbTrans.Rollback();
                        // Marks the run as failed after the rollback; the version lookup, any step
                        // or the commit can lead here.
                        result = false;
                        // The exception is passed to the logger along with the message, and it is
                        // not rethrown.
                        log.Error("DatabaseUpdater.CheckDatabase causes an exception and was rolled back: ", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Also receives an exception thrown by Rollback inside the inner catch, so a
                // failed rollback still ends with false rather than escaping the method.
                result = false;
                // Logs with a different message than the inner catch, which separates failures
                // before or during rollback from those handled by the rollback path.
                log.Error("DatabaseUpdater.CheckDatabase causes an exception: ", ex);
            }

            // true only if no exception reached either catch block.
            return result;
        }
    }
}
