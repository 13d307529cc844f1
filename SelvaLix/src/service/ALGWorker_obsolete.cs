/*
 * Runs an external generator program to produce a key XML file and a licence file, then exposes
 * both results through the two public string fields. doALGCall writes the order XML, and the
 * config XML when one is given, into the project's generator folder. It then sweeps old temporary
 * outputs, starts the generator with all file paths as arguments, and reads the outputs back. Each
 * stage runs only while the return code is still 0, so the first failure decides the result.
 * fillCPKey separately builds a copy-protection key and appends it to a key list.
 */
using SelvaLix.Domain.Entities;
using SelvaLix.Properties;
using Newtonsoft.Json;
using PelteLinMySQL.NET;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;

namespace SelvaLix.service
{
    public class ALGWorker_obsolete
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds the outer XML of the key file. It is reset to empty only after the generator has
        /// exited with 0, so after an earlier failure it still holds whatever a previous call on
        /// this instance left.
        /// </summary>
        public string ALGCallKey = "";
        /// <summary>
        /// Holds the licence file as Base64 text and follows the same reset rule as ALGCallKey. It
        /// stays empty if the generator wrote no licence file.
        /// </summary>
        public string ALGCallLicFileString = "";

        // ALGOrder als xml-String
        // gibt 3051 zurück, wenn ALGOrder fehlerhafte XML enthält
        // gibt 3052 zurück, wenn configxml fehlerhaft ist
        // gibt 3054 zurück, wenn Fehler beim Base64-Codieren des Lizenzfiles aufgetreten ist
        // gibt 3055 zurück, wenn das KeyOutput nicht als XML gelesen werden kann.

        public int doALGCall(WebProject prj, string order, string config)
        {
            // Stays 0 while every stage succeeds. Each later block checks it first, so only the
            // first error code is returned.
            int retco = 0;

            //Konfiguration
            string gp = prj.GeneratorPath;
            string fcfg = "";
            string forder = "";
            string flog;

            //Output der Lizenzfile-Generierung und einer Lizenz in beliebigem Format
            string flickey;
            string flicfile;

            #region Parameter stimmen...        
            // The order is parsed with no XML resolver, so external resources it references are
            // not resolved. It is then saved back as algcorder.xml in the generator folder,
            // replacing the previous run's file.
            if (retco == 0)
            {
                try
                {
                    XmlDocument d = new XmlDocument();
                    d.XmlResolver = null;
                    d.Load(new StringReader(order));
                    forder = SWUtil.fitPath(gp) + "algcorder.xml";
                    log.Debug("Trying to store order " + forder);
                    d.Save(forder);
                }
                catch (Exception e)
                {
                    log.Error("ALGCall - error in order", e);
                    log.Debug("Erroneous order-xml: " + order);

                    retco = 3051;
                }
            }

            if (retco == 0)
            {
                #region Fehler 3051 noch nicht aufgetreten
                // A blank or whitespace-only config hands the project's own config file to the
                // generator. Otherwise the given XML is parsed the same way and written to
                // algcconfig.xml.
                if (config.Trim().Equals(""))
                {
                    //Da der ALG anscheinend die XML nur als Datei einlesen kann...
                    fcfg = SWUtil.fitPath(gp) + prj.GeneratorConfig;
                    log.Debug("using project config " + fcfg);
                }
                else
                {
                    try
                    {
                        XmlDocument d = new XmlDocument();
                        d.XmlResolver = null;
                        d.Load(new StringReader(config));
                        fcfg = SWUtil.fitPath(gp) + "algcconfig.xml";
                        log.Debug("Trying to store config " + fcfg);
                        d.Save(fcfg);
                    }
                    catch (Exception e)
                    {
                        log.Error("ALGCall - error in config", e);
                        log.Debug("Erroneous config-xml: " + config);

                        retco = 3052;
                    }
                }
            }
            #endregion
            #endregion

            // The log name is fixed, so every run points the generator at the same algc.log.
            flog = SWUtil.fitPath(gp) + "algc.log";

            // A fresh GUID per file keeps each call's output names distinct. These files do not
            // exist yet when the sweep below runs, so it only removes leftovers from earlier
            // calls.
            flickey = SWUtil.fitPath(gp) + "temp_algc_K_" + Guid.NewGuid().ToString() + ".xml";
            flicfile = SWUtil.fitPath(gp) + "temp_algc_X_" + Guid.NewGuid().ToString() + ".lic";


            // This runs even after a 305x error. Outputs are not deleted at the end of a call, so
            // this sweep is what clears the previous run's key and licence files. A failed delete
            // is only logged.
            string[] files = Directory.GetFiles(gp, "temp_algc_*.xml");
            foreach (string fooo in files)
            {
                if (!SWUtil.deleteFileifExists(fooo))
                    log.Warn("Deleting file " + fooo + " failed.");
            }
            files = Directory.GetFiles(gp, "temp_algc_*.lic");
            foreach (string fooo in files)
            {
                if (!SWUtil.deleteFileifExists(fooo))
                    log.Warn("Deleting file " + fooo + " failed.");
            }



            Process p = null;

            if (retco == 0)
            {
                // Passes the order, config, key output, log and licence output paths, plus the
                // current time scrambled with a fixed key string and the number 5.
                string parms = "-o \"" + forder + "\" -c \"" + fcfg + "\" -xk \"" + flickey + "\" -l \"" + flog + "\" -xml yes -xl \"" + flicfile + "\"";
                parms += " -tck " + SWUtil.scrambleTimestamp(DateTime.Now, "TIMESTAMP_SCRAMBLE_KEY_PLACEHOLDER", 5);

                // The generator starts hidden, without the shell, in the generator folder, with
                // standard output redirected to this process.
                var info = new ProcessStartInfo(SWUtil.fitPath(gp) + prj.GeneratorApp, parms);
                info.WindowStyle = ProcessWindowStyle.Hidden;
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                info.WorkingDirectory = SWUtil.fitPath(gp);

                p = new Process();
                p.StartInfo = info;
                p.Start();

                // Standard output is read to its end before WaitForExit, so the generator cannot
                // stall on a full output pipe while this thread waits for it.
                string output = p.StandardOutput.ReadToEnd();

                p.WaitForExit();

                int pco = p.ExitCode;

                // A non-zero exit code is returned unchanged, so callers can receive the
                // generator's own codes as well as the 305x ones.
                if (pco != 0)
                {
                    log.Error("ALGCall - call to ALG failed with error " + pco);
                    retco = pco;
                }
            }

            if (retco == 0)
            {
                ALGCallKey = "";
                ALGCallLicFileString = "";

                #region keyfile lesen
                // A missing key file is not an error: retco stays 0 and ALGCallKey stays empty.
                // The file is loaded as XML and its outer XML text is stored.
                if (File.Exists(flickey))
                {
                    try
                    {
                        log.Debug("ALGCall - reading key file " + flickey + "...");
                        XmlDocument d = new XmlDocument();
                        d.Load(flickey);
                        ALGCallKey = d.OuterXml;
                    }
                    catch (Exception e)
                    {
                        log.Error("Error reading output key xml", e);
                        retco = 3055;
                    }
                }
                #endregion
            }

            if (retco == 0)
            {
                #region licfile lesen
                // The same rule applies to the licence file: if it is absent the result is 0 with
                // an empty string. Otherwise the whole file is read as bytes and Base64-encoded
                // without line breaks.
                if (File.Exists(flicfile))
                {
                    try
                    {
                        log.Debug("ALGCall - reading lic file " + flicfile + "...");
                        using (FileStream fs = new FileStream(flicfile, FileMode.Open, FileAccess.Read))
                        {
                            byte[] a = new byte[fs.Length];
                            fs.Read(a, 0, Convert.ToInt32(fs.Length));
                            ALGCallLicFileString = Convert.ToBase64String(a, Base64FormattingOptions.None);
                        }
                        log.Debug("Base64 encoded licfile has " + ALGCallLicFileString.Length + " characters: " + ALGCallLicFileString);
                    }
                    catch (Exception e)
                    {
                        log.Error("Error converting output lic file in base64", e);
                        retco = 3054;
                    }
                }
                #endregion
            }

            // p is non-null only if the generator was started. A process still running here is
            // asked to close its main window and is killed if that request fails.
            if (p != null)
            {
                if (!p.HasExited)
                {
                    if (!p.CloseMainWindow())
                        p.Kill();
                }
            }

            return retco;
        }


        #region Key-Builders
        /// <summary>
        /// ruft CopyProtection-Key bzw Unlock-Key ab.
        /// </summary>
        /// <returns>
        /// gibt 3101 zurück, wenn Fehler beim Erstellen des Key aufgetreten ist (interner Fehler).
        /// </returns>
        private int fillCPKey(string PSK, string instcode, int copyProtection, ref ALGkeys algkeys, ref string error)
        {
            // Starts as the failure code, so only a non-empty key from BuildCopyProtectionKey
            // changes the result to 0.
            int retco = 3101;
            ActivationKeyBuilder akBu = new ActivationKeyBuilder();
            string key = akBu.BuildCopyProtectionKey(PSK, copyProtection, instcode);
            // On success the key is appended to algkeys as a copy-protection entry and error is
            // cleared. On failure algkeys is left as it was and error gets a fixed message.
            if (!string.IsNullOrEmpty(key))
            {
                //copyProtection
                ALGkey k = new ALGkey();
                k.KeyType = (int)EnumKeyType.ekt_CopyProtection;
                k.TheKey = key;
                algkeys.Add(k);

                error = "";
                retco = 0;
            }
            else
            {
                error = "Error creating a CP/Unlock-key (internal).";
                retco = 3101;
            }
            return retco;
        }
        #endregion
    }

}
