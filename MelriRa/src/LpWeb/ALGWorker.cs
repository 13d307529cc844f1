/*
 * Produces activation keys for a registration request and runs the external key generator for raw
 * order calls. The public execALG looks up the project whose generator configuration matches the
 * one requested. If that project reports a simple product, it builds one copy-protection key
 * locally. Otherwise it hands the request to the project's generator interface. doALGCall writes
 * the order XML (and an optional config XML) into the generator folder and runs the generator as a
 * hidden process. It then loads the key XML and the Base64 licence file it wrote into ALGCallKey
 * and ALGCallLicFileString.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Diagnostics;

using PelteLin.NET;

using log4net;

using MelriRa;

// ALG-Caller
// Version: usage guid

namespace LpWeb
{
    /// <summary>
    /// Summary description for ALGWorker
    /// </summary>
    public class ALGWorker
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Filled only by doALGCall after a successful generator run; it holds the key file's
        /// OuterXml, or "" when no key file was written. The field keeps its previous value when
        /// the run fails earlier.
        /// </summary>
        public String ALGCallKey = "";
        /// <summary>
        /// Base64 of the licence file's raw bytes from the last successful doALGCall, or "" when
        /// the generator wrote no licence file.
        /// </summary>
        public String ALGCallLicFileString = "";

        public ALGWorker()
        {
        }

        /// <summary>
        /// Only the first project whose GeneratorConfig equals algconfig exactly is used, because
        /// of the break. When no project matches, the initial 3011 is returned, and algkeys and
        /// error are left untouched.
        /// </summary>
        public int execALG(String algpath, String algapp, String algconfig, String module, String regname, String instcode, Int32 copyProtection, ref ALGkeys algkeys, ref String error)
        {
            Int32 ret = 3011;
            String PSK;
            Int32 retpsk;

            foreach (WebProject dg in ASConfiguration.Projects)
            {
                if (dg.GeneratorConfig == algconfig)
                {
                    PSK = "";
                    // doSimpleProduct fills PSK by reference. The NoError result decides between
                    // building a key locally and calling the full generator.
                    retpsk = dg.doSimpleProduct(algpath, algconfig, module, ref PSK);
                    if (retpsk == (int)errors.NoError)
                    {
                        // Simple-product path: one copy-protection key derived from PSK, the
                        // installation code and the copyProtection value is appended to algkeys.
                        ret = fillCPKey(PSK, instcode, copyProtection, ref algkeys, ref error);
                    }
                    else
                    {
                        log.Debug("Check for simple product failed with code " + retpsk + ", using ALG...");
                        // Fallback path: the generator interface is built from the matched
                        // project's own GeneratorPath.
                        ret = execALG(dg, module, regname, instcode, copyProtection, ref algkeys, ref error);
                    }
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Creates the generator interface with the language fixed to "english". Its
        /// GenerateKey4Service result code is passed straight back, and it fills algkeys and error
        /// by reference.
        /// </summary>
        private int execALG(WebProject prj, String module, String regname, String instcode, Int32 copyProtection, ref ALGkeys algkeys, ref String error) 
        {
            log.Debug("called execALG(path=" + prj.GeneratorPath + ", app=" + prj.GeneratorApp + ", config=" + prj.GeneratorConfig + ", module=" + module + ", regname=" + regname +  ", instcode=" + instcode + ", copyProtection=" + Convert.ToString(copyProtection) + ")...");

            MelriRa.LPWASALGInterface lw = new MelriRa.LPWASALGInterface(prj, prj.GeneratorPath, "english");
            return lw.GenerateKey4Service(module, regname, copyProtection, instcode, ref algkeys, ref error);
        }

        /// <summary>
        /// Returns 0 on success. Otherwise it returns one of the ALGCall error codes for bad order
        /// or config XML or unreadable output files, or the generator's non-zero exit code. Each
        /// later stage runs only while ret is still 0.
        /// </summary>
        public int doALGCall(WebProject prj, String order, String config)
        {
            int ret = 0;
            String algpath = prj.GeneratorPath;
            String algconfig = "";
            String orderfilename = "";
            XmlDocument orderdoc;
            if (ret == 0)
            {
                try
                {
                    orderdoc = new XmlDocument();
                    // Setting XmlResolver to null stops the parser from resolving external
                    // entities or DTDs named in the incoming XML.
                    orderdoc.XmlResolver = null;
                    orderdoc.Load(new System.IO.StringReader(order));
                    // The order is always written to the same fixed name in the generator folder,
                    // so two calls running at once on one project would overwrite each other's
                    // order file.
                    orderfilename = SWUtil.fitPath(algpath) + "algcorder.xml";
                    log.Debug("Trying to store order " + orderfilename);
                    orderdoc.Save(orderfilename);
                }
                catch (Exception ex)
                {
                    log.Error("ALGCall - error in order", ex);
                    log.Debug("Erroneous order-xml: " + order);
                    ret = (int)errors.ALGCallErrorInOrderXML;
                }
            }

            if (ret == 0)
            {
                // A blank config (after trimming) means the project's stored config file is passed
                // to the generator. Any other text must be well-formed XML and is written to a
                // fixed file, algcconfig.xml.
                if (config.Trim().Equals(""))
                {
                    algconfig = SWUtil.fitPath(algpath) + prj.GeneratorConfig;
                    log.Debug("using project config " + algconfig);
                }
                else
                {
                    try
                    {
                        XmlDocument algcconfigdoc;
                        algcconfigdoc = new XmlDocument();
                        algcconfigdoc.XmlResolver = null;
                        algcconfigdoc.Load(new System.IO.StringReader(config));
                        algconfig = SWUtil.fitPath(algpath) + "algcconfig.xml";
                        log.Debug("Trying to store config " + algconfig);
                        algcconfigdoc.Save(algconfig);
                    }
                    catch (Exception ex)
                    {
                        log.Error("ALGCall - error in config", ex);
                        log.Debug("Erroneous config-xml: " + config);
                        ret = (int)errors.ALGCallErrorInConfigXML;
                    }
                }
            }
            String logfilename = SWUtil.fitPath(algpath) + "algc.log";
            // Each output name carries its own fresh GUID, so the key and licence files of one run
            // never share a name with any other run.
            String outputKeyFilename = SWUtil.fitPath(algpath) + "temp_algc_K_" + Guid.NewGuid().ToString() + ".xml";
            String outputLicFilename = SWUtil.fitPath(algpath) + "temp_algc_X_" + Guid.NewGuid().ToString() + ".lic";

            // Removes every earlier temp_algc_ output left in the folder before the run, including
            // those from other calls. This runs even when the order or config step has already
            // failed.
            foreach (String fname in System.IO.Directory.GetFiles(algpath, "temp_algc_*.xml"))
            {
                if (!SWUtil.deleteFileifExists(fname))
                    log.Warn("Deleting file " + fname + " failed.");
            }

            foreach (String fname in System.IO.Directory.GetFiles(algpath, "temp_algc_*.lic"))
            {
                if (!SWUtil.deleteFileifExists(fname))
                    log.Warn("Deleting file " + fname + " failed.");
            }

            Process proc = null;
            if (ret == 0)
            {
                // The generator gets the order, config, key-output, log and licence-output paths
                // as quoted arguments, with XML output switched on.
                String casParams = "-o \"" + orderfilename + "\" -c \"" + algconfig + "\" -xk \"" + outputKeyFilename + "\" -l \"" + logfilename + "\" -xml yes -xl \"" + outputLicFilename + "\"";

                // Appends a scrambled form of the current time as the -tck argument.
                casParams = casParams + " -tck " + SWUtil.scrambleTimestamp(DateTime.Now, "TIMESTAMP_SCRAMBLE_KEY", 5);

                ProcessStartInfo pi = new ProcessStartInfo(SWUtil.fitPath(algpath) + prj.GeneratorApp, casParams);
                pi.WindowStyle = ProcessWindowStyle.Hidden;
                pi.UseShellExecute = false;
                pi.RedirectStandardOutput = true;
                pi.WorkingDirectory = SWUtil.fitPath(algpath);

                proc = new Process();
                proc.StartInfo = pi;
                proc.Start();
                // Standard output is read to the end before WaitForExit. With output redirected,
                // waiting first could block once the pipe buffer fills and the generator stalls on
                // writing.
                proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();

                int procresultrpkey = proc.ExitCode;
                // Any non-zero exit code becomes the method's return value as is, so callers see
                // the generator's own code.
                if (procresultrpkey != 0)
                {
                    log.Error("ALGCall - call to ALG failed with error " + procresultrpkey);
                    ret = procresultrpkey;
                }
            }

            if (ret == 0)
            {
                // Both outputs are reset here so they reflect only this run. A missing key or
                // licence file is not an error and just leaves the matching field "".
                ALGCallKey = "";
                ALGCallLicFileString = "";
                if (System.IO.File.Exists(outputKeyFilename))
                {
                    // key file
                    try
                    {
                        log.Debug("ALGCall - reading key file " + outputKeyFilename + "...");
                        XmlDocument doc = new XmlDocument();
                        doc.Load(outputKeyFilename);
                        ALGCallKey = doc.OuterXml;
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error reading output key xml", ex);
                        ret = (int)errors.ALGCallErrorAccesingKeyFile;
                    }
                }
                // The licence file is read only if the key file (when present) loaded without
                // error.
                if (ret == 0 && System.IO.File.Exists(outputLicFilename))
                {
                    // lic file
                    try
                    {
                        log.Debug("ALGCall - reading lic file " + outputLicFilename + "...");
                        using (FileStream licfs = new FileStream(outputLicFilename, FileMode.Open, FileAccess.Read))
                        {
                            // The buffer is sized to the whole file and Base64 is encoded with no
                            // line breaks. For example, a 3-byte file yields 4 characters.
                            byte[] licbuf = new byte[licfs.Length];
                            licfs.Read(licbuf, 0, Convert.ToInt32(licfs.Length));
                            ALGCallLicFileString = System.Convert.ToBase64String(licbuf, Base64FormattingOptions.None);
                        }
                        log.Debug("Base64 encoded licfile has " + ALGCallLicFileString.Length + " characters: " + ALGCallLicFileString);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error converting output lic file in base64", ex);
                        ret = (int)errors.ALGCallErrorAccesingLicFile;
                    }
                }
            }

            // Makes sure the process is not left running. If it still has not exited, a polite
            // close of its main window is tried, and it is killed when that request is not
            // accepted.
            if (proc != null)
            {
                if (!proc.HasExited)
                {
                    if (!proc.CloseMainWindow())
                    {
                        proc.Kill();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns NoError and clears error when ActivationKeyBuilder yields a non-empty key. In
        /// that case exactly one ALGkey of KEYTYPE_CP is added, with ModuleID and Modulename left
        /// "". On a null or empty key it sets an error text, adds nothing and returns
        /// ActivationKeyGenerationFailed. algkeys must already exist, since Add is called on it.
        /// </summary>
        private int fillCPKey(String PSK, String instcode, Int32 copyProtection, ref ALGkeys algkeys, ref String error)
        {
            int ret = (int)errors.ActivationKeyGenerationFailed;

            MelriRa.ActivationKeyBuilder akb = new MelriRa.ActivationKeyBuilder();
            String cpKey = akb.BuildCopyProtectionKey(PSK, copyProtection, instcode);

            if (!String.IsNullOrEmpty(cpKey))
            {
                ALGkey cpAlgKey = new ALGkey();
                cpAlgKey.KeyType = (Int16)KeyTypes.KEYTYPE_CP;
                cpAlgKey.TheKey = cpKey;
                algkeys.Add(cpAlgKey);
                error = "";
                ret = (int)errors.NoError;
            }
            else
            {
                error = "Error creating a CP/Unlock-key (internal).";
                ret = (int)errors.ActivationKeyGenerationFailed;
            }

            return ret;
        }
    }
}
