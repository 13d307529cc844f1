/*
 * Produces license keys for a project, either by building a copy-protection key when the project's
 * simple-product check succeeds or by handing the request to the key generator interface.
 * doALGCall runs the project's generator executable on an order XML and collects its key XML and
 * base64 license file. Those results are left in the public ALGCallKey and ALGCallLicFileString
 * fields, so a caller reads them from the same instance after the call. Errors travel as int
 * return values, with 0 meaning success.
 */
using System;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using log4net;
using PelteLin.NET;

namespace SelvaLix.service
{
	public class ALGWorker
	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// execute call to ALG.exe
		/// return: 0 if everything is going well, other value if error occurs
		/// </summary>
		public int execALG(string algpath, string algapp, string algconfig, 
			string module, string regname, string instcode, int copyProtection, 
			ref ALGkeys algkeys, ref string error)
		{
			// Stays 3011 when no project in ASConfiguration.Projects has a GeneratorConfig equal
			// to algconfig; algkeys and error are then left unchanged.
			int retval=3011;
			//check for SimpleProduct...
			foreach(WebProject p in ASConfiguration.Projects){
				// Only the first matching project is used; the break ends the search.
				if(p.GeneratorConfig==algconfig){
					//There must be a matching project !!
					string PSK="";
					int cp=p.doSimpleProduct(algpath, algconfig, module, ref PSK);
					// A 0 from doSimpleProduct means PSK was filled and a copy-protection key is
					// built from it; any other code falls back to the generator.
					if(cp==0){
						retval=fillCPKey(PSK, instcode, copyProtection, 
							ref algkeys, ref error);
					}else{

						log.Debug("Check for simple product failed with code "+cp+", using ALG...");
						retval=execALG(p, module, regname, instcode, copyProtection, ref algkeys, ref error);
					}
					break;//found.
				}
			}
			return retval;
		}
		/// <summary>
		/// execute call to ALG.exe
		/// return: 0 if everything is going well, other value if error occurs
		/// </summary>
		private int execALG(WebProject prj, 
						   string module, string regname, string instcode, int copyProtection, 
						   ref ALGkeys algkeys, ref string error)
		{
			log.Debug("called execALG(path="+prj.GeneratorPath+", app="+prj.GeneratorApp+
				", config="+prj.GeneratorConfig+", module="+module+
				", regname="+regname+", instcode="+instcode+
				", copyProtection="+Convert.ToString(copyProtection)+")...");
			int retval=0;
			// The interface is always created with english as its language.
			SelvaLix.Impl.LPWASALGInterface alg=new SelvaLix.Impl.LPWASALGInterface(prj, prj.GeneratorPath, "english");
			retval=alg.GenerateKey4Service(module, regname, copyProtection, instcode, ref algkeys, ref error);
			return retval;
		}
//--------------	ALGCall
		public int doALGCall(WebProject prj, string order, string config) 
		{
			// Each later step runs only while retval is still 0, so the first failure code (3051,
			// 3052, the generator's exit code, 3055 or 3054) is the one returned.
			int retval=0;
			string algpath=prj.GeneratorPath;
			string orderFile="";
			string configFile="";
			string algPars="";
			if(retval==0)
			{
				try
				{//Readable with XmlDocument, but we need a file
					XmlDocument doc=new XmlDocument();
					// Loading the order into an XmlDocument checks that it is well-formed before
					// it is saved as a file for the generator.
					doc.Load(new StringReader(order));
					orderFile=SWUtil.fitPath(algpath)+"algcorder.xml";
					log.Debug("Trying to store order "+orderFile);
					doc.Save(orderFile);
				}
				catch(Exception e)
				{
					log.Error("ALGCall - error in order", e);
					log.Debug("Erroneous order-xml: "+order);
					retval=3051;
				}
			}
			if(retval==0)
			{
				// An empty or whitespace config selects the project's own config file; a null
				// config throws here.
				if(config.Trim().Equals(""))
				{//use the config-file from the project
					configFile=SWUtil.fitPath(algpath)+prj.GeneratorConfig;
					log.Debug("using project config "+configFile);
				}
				else
				{
					try
					{
						XmlDocument doc=new XmlDocument();
						doc.Load(new StringReader(config));
						configFile=SWUtil.fitPath(algpath)+"algcconfig.xml";
						log.Debug("Trying to store config "+configFile);
						doc.Save(configFile);
					}
					catch(Exception e)
					{
						log.Error("ALGCall - error in config", e);
						log.Debug("Erroneous config-xml: "+config);
						retval=3052;
					}
				}
			}
			string logFile=SWUtil.fitPath(algpath)+"algc.log";
			// A new GUID per file keeps names unique; the cleanup below removes leftovers of
			// earlier calls matching the temp_algc_ patterns, and it runs even when an earlier
			// step failed.
			string algkeyFile=SWUtil.fitPath(algpath)+"temp_algc_K_"+System.Guid.NewGuid().ToString()+".xml";
			string alglicFile=SWUtil.fitPath(algpath)+"temp_algc_X_"+System.Guid.NewGuid().ToString()+".lic";
			foreach (string file in Directory.GetFiles(algpath, "temp_algc_*.xml"))
			{
				if(!SWUtil.deleteFileifExists(file)){
					log.Warn("Deleting file "+file+" failed.");
				}
			}
			foreach (string file in Directory.GetFiles(algpath, "temp_algc_*.lic"))
			{
				if(!SWUtil.deleteFileifExists(file)){
					log.Warn("Deleting file "+file+" failed.");
				}
			}

			Process algProc=null;
			if(retval==0)
			{
				//Using Ticket-Mechanism to keep ALGC alive...
				//Do *not* change or find a better way to protect AS...
				//if you don't know what you're doing, please *please* don't touch this !
				algPars= "-o \""+orderFile+"\" -c \""+configFile+"\""+
					" -xk \""+algkeyFile+"\" -l \""+logFile+"\" -xml yes"+
					" -xl \""+alglicFile+"\"";
				algPars+=" -tck "+SWUtil.scrambleTimestamp(DateTime.Now, "<ALGC_TICKET_KEY>", 5);

				ProcessStartInfo algStartInfo=new ProcessStartInfo(
					SWUtil.fitPath(algpath)+prj.GeneratorApp
					 , algPars);
				algStartInfo.WindowStyle=ProcessWindowStyle.Hidden;
				algStartInfo.UseShellExecute=false;
				algStartInfo.RedirectStandardOutput=true;
				algStartInfo.WorkingDirectory=SWUtil.fitPath(algpath);
				
				algProc=new Process();
				algProc.StartInfo=algStartInfo;
				algProc.Start();
				// Output is read to the end before WaitForExit so the child cannot block on a full
				// pipe.
				string algOutput=algProc.StandardOutput.ReadToEnd();
				algProc.WaitForExit();
				int retcode=algProc.ExitCode;
				if(retcode!=0)
				{
					log.Error("ALGCall - call to ALG failed with error "+retcode);
					retval=retcode;
				}
			}
			// read key file
			if(retval==0)
			{
				// Both result fields are reset only when the run succeeded; after a failure they
				// keep the values of the previous call.
				this.ALGCallKey="";
				this.ALGCallLicFileString="";
				// A missing key file is not an error: ALGCallKey stays empty and retval stays 0.
				if (File.Exists(algkeyFile))
				{
					try
					{
						log.Debug("ALGCall - reading key file "+algkeyFile+"...");
						XmlDocument doc=new XmlDocument();
						doc.Load(algkeyFile);
						this.ALGCallKey=doc.OuterXml;
					}
					catch(Exception e)
					{
						log.Error("Error reading output key xml", e);
						retval=3055;
					}
				}
			}
			
			if(retval==0)
			{
				if (File.Exists(alglicFile))
				{
					try
					{
						log.Debug("ALGCall - reading lic file "+alglicFile+"...");
						using(FileStream fs=new FileStream(alglicFile, FileMode.Open, FileAccess.Read))
						{
							Byte []licBuffer = new Byte[fs.Length];
							fs.Read(licBuffer, 0, Convert.ToInt32(fs.Length));
							// The whole license file is returned base64-encoded without line
							// breaks.
							this.ALGCallLicFileString = Convert.ToBase64String(licBuffer,Base64FormattingOptions.None);
						}
						log.Debug("Base64 encoded licfile has "+
							this.ALGCallLicFileString.Length+
							" characters.");
					}
					catch(Exception e)
					{
						log.Error("Error converting output lic file in base64", e);
						retval=3054;
					}
				}
			}
			//terminate a hanging algc
			if(algProc!=null)
			{
				// A process still running is asked to close its main window and killed when that
				// request cannot be sent.
				if(!algProc.HasExited)
				{
					if(!algProc.CloseMainWindow())
					{
						algProc.Kill();
					}
				}
			}
			return retval;
		}
		public string ALGCallKey="";
		public string ALGCallLicFileString="";

		//-------------------------------- CP-STUFF ---------------------------

		/// <summary>
		/// fill-in activation code, and store error text if needed
		/// </summary>
		private int fillCPKey(string PSK, string instcode, int copyProtection, 
			ref ALGkeys algkeys, ref string error){
			// Returns 0 and appends one key of type 1 when ActivationKeyBuilder returns a
			// non-empty key; otherwise sets error and returns 3101.
			int retval=3101;
			ActivationKeyBuilder akb=new ActivationKeyBuilder();
			string CPKey=akb.BuildCopyProtectionKey(PSK, copyProtection, instcode);
			if(!string.IsNullOrEmpty(CPKey)){
				ALGkey k=new ALGkey();
				k.KeyType=1;
				k.TheKey=CPKey;
				algkeys.Add(k);
				error="";
				retval=0;
			}else{
				error="Error creating a CP/Unlock-key (internal).";
				retval=3101;
			}
			return retval;
		}
	}
}
