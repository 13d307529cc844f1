/*
 * Runs the external ALGWAS program through XML command and result files in the alg folder, either
 * to check this server's own license or to apply a license key. CheckAndReadWASLicense writes a
 * check command, runs the program and parses the win and mac entries. For entries in activation
 * state 2 it runs a second checkmodule command, then publishes both infos to
 * ASConfiguration.ASLicenceInfos. ApplyWASKey writes an applyoractivate command, runs the program
 * and then re-reads the license through CheckAndReadWASLicense. Both methods reuse fixed file
 * paths under one instance lock, and checkALGWASVersion validates every result file before its
 * values are read.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using log4net;
using PelteLin.NET;

namespace SelvaLix.service	{
	
	/// <summary>
	/// Create instances during an ASP.NET request: the constructor resolves the folder through
	/// HttpContext.Current, which is null outside a request.
	/// </summary>
	public class ALGWASWorker	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Absolute paths of the command, result and log files; the names are appended directly to
		/// the SWUtil.fitPath result, and the same paths are reused on every call, which is why
		/// access goes through the instance locks.
		/// </summary>
		private string _algDir;
		private string _checkCommandFile;
		private string _checkResultFile;
		private string _checkModuleCommandFile;
		private string _checkModuleResultFile;
		private string _actCommandFile;
		private string _actResultFile;
		private string _logFile;

		/// <summary>
		/// Guards only the process start and wait in CallALGWAS; as an instance field it serializes
		/// runs on this worker, not across separate workers.
		/// </summary>
		private object lockALGWASObject=new object();

		public ALGWASWorker()		{
			_algDir=SWUtil.fitPath(HttpContext.Current.Server.MapPath("~/alg"));
			_checkCommandFile = _algDir + "ALGWASCmd_Check.xml";
			_checkResultFile = _algDir + "ALGWASRes_Check.xml";
			_checkModuleCommandFile = _algDir + "ALGWASCmd_CheckModule.xml";
			_checkModuleResultFile = _algDir + "ALGWASRes_CheckModule.xml";
			_actCommandFile = _algDir + "ALGWASCmd_Activation.xml";
			_actResultFile = _algDir + "ALGWASRes_Activation.xml";
			_logFile = _algDir + "alg_lic_call.log";
		}

		#region Public Functions

		/// <summary>
		/// Held by both public methods so they do not overwrite each other's fixed-name files on
		/// this instance; ApplyWASKey calls CheckAndReadWASLicense while holding it, which works
		/// because C# locks are re-entrant for the same thread.
		/// </summary>
		private object lockObject=new object();

		/// <summary>
		/// Returns true once ASConfiguration.ASLicenceInfos has been replaced, and false after any
		/// exception, in which case the previous list stays in place. A non-zero ALGWAS exit code
		/// is only logged: the method still publishes two default info objects and returns true.
		/// forceCheckModule only ends up in the ForceCheck element of the second command.
		/// </summary>
		public bool CheckAndReadWASLicense(bool forceCheckModule)
		{
			lock(lockObject)
			{
				try
				{
					log.Debug("ALGWASWorker.ReadWASLicense called...");

					ASLicenceInfo winLicInfo=new ASLicenceInfo();
					ASLicenceInfo macLicInfo=new ASLicenceInfo();

					// Erzeuge Befehls-Datei
					string command=
						String.Format("<ALGWASCmd><Version>{0}</Version><Commands>"+
						"<Command id=\"check_win\" type=\"check\"><ModuleID>MMF001</ModuleID></Command>" +
						"<Command id=\"check_mac\" type=\"check\"><ModuleID>MMF002</ModuleID></Command>" +
						"</Commands></ALGWASCmd>", Assembly.GetExecutingAssembly().GetName().Version.ToString());
					log.Info("Call Check with command: "+command);
					StreamWriter writer=null;

					// The check command is written only when no file of that name exists; the
					// finally block deletes it after every call.
					if (!File.Exists(_checkCommandFile))
					{
						writer = new StreamWriter(_checkCommandFile);
						writer.Write(command);
						writer.Close();
					}
                    
					// Rechte Datei löschen
					if (File.Exists(_checkResultFile))
					{
						// A stale result must be removed before the run, otherwise a run that
						// writes nothing would leave old data to be parsed.
						log.Debug("The result file already exists. Delete it...");
						File.Delete(_checkResultFile);
					}

					// -lic passes the command file, -xlic the result file path and -l the shared
					// log file; each path is quoted so spaces survive.
					string args=" -lic \""+_checkCommandFile+
						"\" -xlic \""+_checkResultFile+"\"" +
						" -l \""+_logFile+"\"";
					int algwasret=CallALGWAS(args);

					switch(algwasret)
					{
						case 0:	// Check finished successfully
							// Exit code 0 without a result file is treated as an error and ends in
							// the catch block.
							if (File.Exists(_checkResultFile))
							{
								XmlDocument result=new XmlDocument();
								result.Load(_checkResultFile);

								// Version prüfen
								checkALGWASVersion(result);

								// Each result is found by the id written into the command, so the
								// ids in the command string and these XPath queries must stay in
								// step.
								XmlNode resultWin=result.SelectSingleNode("//Command[@id='check_win']");
								if (resultWin == null)
									throw new Exception("The result file doesn't contain win information!");
								winLicInfo.Type="win";
								// A missing result attribute defaults to -1 and a missing
								// ActivationState to 0; non-numeric text makes Convert throw,
								// which ends the whole call with false.
								winLicInfo.Result=Convert.ToInt32(ReadAttribute(resultWin,"result","-1"),10);
								winLicInfo.ActivationState=Convert.ToInt32(ReadNode(resultWin,"ActivationState","0"),10);
								// Only results 0 and 1 count as licensed; a result of -1 from a
								// missing attribute leaves Licensed false.
								if (winLicInfo.Result==0 || winLicInfo.Result==1)
									winLicInfo.Licensed=true;
								else
									winLicInfo.Licensed=false;
								// A missing Expires element defaults to DateTime.MinValue in XML
								// form; replacing the space with T turns a "date time" value into
								// the form XmlConvert.ToDateTime accepts.
								string expires = ReadNode(resultWin,"Expires", XmlConvert.ToString(DateTime.MinValue,XmlDateTimeSerializationMode.Local)).Replace(" ","T");
								// An empty Expires element maps to DateTime.MinValue instead of
								// failing to parse.
								winLicInfo.Expires = expires==string.Empty ? DateTime.MinValue : XmlConvert.ToDateTime(expires,XmlDateTimeSerializationMode.Local);
								winLicInfo.logMe("Win-License");

								// The mac entry is read exactly like the win entry, with the same
								// defaults.
								XmlNode resultMac=result.SelectSingleNode("//Command[@id='check_mac']");
								if (resultMac == null)
									throw new Exception("The result file doesn't contain mac information!");
								macLicInfo.Type="mac";
								macLicInfo.Result=Convert.ToInt32(ReadAttribute(resultMac,"result","-1"),10);
								macLicInfo.ActivationState=Convert.ToInt32(ReadNode(resultMac,"ActivationState","0"),10);
								if (macLicInfo.Result==0 || macLicInfo.Result==1)
									macLicInfo.Licensed=true;
								else
									macLicInfo.Licensed=false;
								expires = ReadNode(resultMac,"Expires", XmlConvert.ToString(DateTime.MinValue,XmlDateTimeSerializationMode.Local)).Replace(" ","T");
								macLicInfo.Expires = expires==string.Empty ? DateTime.MinValue : XmlConvert.ToDateTime(expires,XmlDateTimeSerializationMode.Local);
								macLicInfo.logMe("Mac-License");
							}
							else
							{
								throw new Exception("There result file wasn't created!");
							}
							break;
						default:// ALGWAS error:
							log.Error("The ALGWAS returns: "+algwasret); // #01 - #10
							break;
					}

					// ActivationState stays 0 when the first run failed, so the second run happens
					// only after a successful check reported state 2 for at least one entry.
					if(winLicInfo.ActivationState==2 || macLicInfo.ActivationState==2)
					{	//no license status, check module only:
						// Only entries in state 2 get a checkmodule command; with just win in
						// state 2 the command holds one Command element. ForceCheck is written as
						// True or False by bool.ToString.
						command=
							String.Format("<ALGWASCmd><Version>{0}</Version><Commands>" +
							(winLicInfo.ActivationState==2 ? "<Command id=\"checkmodule_win\" type=\"checkmodule\"><ModuleID>MMF001</ModuleID><ForceCheck>"+forceCheckModule.ToString()+"</ForceCheck></Command>" :
								string.Empty) +
							(macLicInfo.ActivationState==2 ? "<Command id=\"checkmodule_mac\" type=\"checkmodule\"><ModuleID>MMF002</ModuleID><ForceCheck>"+forceCheckModule.ToString()+"</ForceCheck></Command>" :
								string.Empty) +
							"</Commands></ALGWASCmd>", Assembly.GetExecutingAssembly().GetName().Version.ToString());
						log.Info("Call CheckModule with command: "+command);
						// reset files
						if (File.Exists(_checkModuleCommandFile))
						{
							log.Debug("The cmd file already exists. Delete it...");
							File.Delete(_checkModuleCommandFile);
						}
						// Unlike the check command, this file is always rewritten because its
						// content depends on the states just read.
						writer = new StreamWriter(_checkModuleCommandFile);
						writer.Write(command);
						writer.Close();
						
						// Rechte Datei löschen
						if (File.Exists(_checkModuleResultFile))
						{
							log.Debug("The result file already exists. Delete it...");
							File.Delete(_checkModuleResultFile);
						}

						args=" -lic \""+_checkModuleCommandFile+
							"\" -xlic \""+_checkModuleResultFile+"\"" +
							" -l \""+_logFile+"\"";
						algwasret=CallALGWAS(args);
			
						switch(algwasret)
						{
							case 0:	// Check finished successfully
								if (File.Exists(_checkModuleResultFile))
								{
									XmlDocument result=new XmlDocument();
									result.Load(_checkModuleResultFile);

									// Version prüfen
									checkALGWASVersion(result);

									// Only entries that were asked for are looked up, so a missing
									// checkmodule_mac entry does not matter when mac was not in
									// state 2.
									if(winLicInfo.ActivationState==2){
										XmlNode resultWin=result.SelectSingleNode("//Command[@id='checkmodule_win']");
										if (resultWin == null)
											throw new Exception("The result file doesn't contain win information!");
										winLicInfo.CheckModuleResult=Convert.ToInt32(ReadAttribute(resultWin,"result","-1"),10);
										log.Debug("CheckModule Win returns: "+winLicInfo.CheckModuleResult);
									}
									if(macLicInfo.ActivationState==2){
										XmlNode resultMac=result.SelectSingleNode("//Command[@id='checkmodule_mac']");
										if (resultMac == null)
											throw new Exception("The result file doesn't contain mac information!");
										macLicInfo.CheckModuleResult=Convert.ToInt32(ReadAttribute(resultMac,"result","-1"),10);
										log.Debug("CheckModule Mac returns: "+macLicInfo.CheckModuleResult);
									}
								}
								else
								{
									throw new Exception("There result file wasn't created!");
								}
								break;
							default:// ALGWAS error:
								log.Error("The ALGWAS returns: "+algwasret); // #01 - #10
								break;
						}
					}

					// A new list replaces the old one rather than clearing it, with win first and
					// mac second.
					ASConfiguration.ASLicenceInfos=new List<ASLicenceInfo>();
					ASConfiguration.ASLicenceInfos.Add(winLicInfo);
					ASConfiguration.ASLicenceInfos.Add(macLicInfo);

					return true;
				}
				catch(Exception ex)
				{
					log.Error("ALGWASWorker.IsWASLicensed caused an exception:", ex);
					return false;
				}
				finally
				{
					// Runs after success, failure and early return alike, deleting all four check
					// files so the next call never finds stale content.
					if (File.Exists(_checkModuleCommandFile))
					{
						log.Debug("Clean up check module command file...");
						File.Delete(_checkModuleCommandFile);
					}
					if (File.Exists(_checkModuleResultFile))
					{
						log.Debug("Clean up check module result file...");
						File.Delete(_checkModuleResultFile);
					}
					if (File.Exists(_checkCommandFile))
					{
						log.Debug("Clean up check command file...");
						File.Delete(_checkCommandFile);
					}
					if (File.Exists(_checkResultFile))
					{
						log.Debug("Clean up check result file...");
						File.Delete(_checkResultFile);
					}
				}
			}
		}

		/// <summary>
		/// Returns an empty string when ALGWAS reports result 0, "Error: 258" plus language text
		/// 627 for result 258, "Error: " plus the code for other results, and the unexpected.error
		/// text when the process fails or anything throws. info must be non-null with a non-empty
		/// Key; exceptions are logged and returned as text, never rethrown.
		/// </summary>
		public string ApplyWASKey(ASLicenceInfo info, string language)
		{
			lock(lockObject)
			{
				try
				{
					log.Debug("ALGWASWorker.ActivateWAS called...");
					if(info==null)
						throw new Exception("ASLicenceInfo is null");
					if(string.IsNullOrEmpty(info.Key))
						throw new Exception("ASLicenceInfo doesn't contain a key");

					// Erzeuge Befehls-Datei

					string command=
						String.Format("<ALGWASCmd><Version>{0}</Version><Commands><Command id=\"applyoractivate\" "+
						"type=\"applyoractivate\"><Key>{1}</Key><Customername>{2}"+
						"</Customername><EMail>{3}</EMail></Command></Commands></ALGWASCmd>", 
						Assembly.GetExecutingAssembly().GetName().Version.ToString(),
						System.Security.SecurityElement.Escape(info.Key),
						System.Security.SecurityElement.Escape(info.CustomerName),
						System.Security.SecurityElement.Escape(info.Email));
				
					// Vorhandene Datei löschen, falls vorhanden
					if (File.Exists(_actCommandFile))
					{
						log.Debug("The command file already exists. Delete it...");
						File.Delete(_actCommandFile);
					}
					// Key, customer name and e-mail were escaped with SecurityElement.Escape so
					// characters such as & or < cannot break the command XML.
					log.Info("Write command file: "+_actCommandFile);
					StreamWriter writer = new StreamWriter(_actCommandFile);
					writer.Write(command);
					writer.Close();

					// Rechte Datei löschen
					if (File.Exists(_actResultFile))
					{
						log.Debug("The result file already exists. Delete it...");
						File.Delete(_actResultFile);
					}
					// Besides the file arguments used by the check calls, -tck passes a scrambled
					// current timestamp as a ticket.
					string args=" -lic \""+_actCommandFile+
						"\" -xlic \""+_actResultFile+"\"" +
						" -tck "+SWUtil.scrambleTimestamp(DateTime.Now, "<ALGWAS_TICKET_KEY>", 5)+" -l \""+_logFile+"\"";
					int algwasret=CallALGWAS(args);

					switch(algwasret)
					{
						case 0:	// executed successfully
							if (File.Exists(_actResultFile))
							{
								// Lese Applicationsresultat aus
								XmlDocument result=new XmlDocument();
								result.Load(_actResultFile);

								// Version prüfen
								checkALGWASVersion(result);
				
								XmlNode resultConfig=result.SelectSingleNode("//Command[@id='applyoractivate']");
								if (resultConfig == null)
									throw new Exception("The result file doesn't contain applyoractivate information!");

								int res=Convert.ToInt32(ReadAttribute(resultConfig,"result","-1"),10);
								// The license is re-read whatever res is, so
								// ASConfiguration.ASLicenceInfos reflects the state after this
								// attempt; the boolean it returns is ignored.
								CheckAndReadWASLicense(false);
								if(res==0){
									return string.Empty;//none = OK
								}else if(res==258){
									return "Error: 258 ("+SelvaLix.Impl.LanguageCollection.getTextForID(language, 627)+")";
								}else{
									return "Error: "+res;
								}
							}
							else
							{
								throw new Exception("There result file wasn't created!");
							}
						// ALGWAS error:
						default:
							// Any non-zero exit code, including -1 from a failed CallALGWAS,
							// reaches the caller only as the generic localized text.
							log.Error("The ALGWAS returns: "+algwasret); // #01 - #10
							//return description to caller
							return LPWASLanguageCollection.getErrorText(language, "unexpected.error");
					}
				}
				catch(Exception ex)
				{
					log.Error("ALGWASWorker.ActivateWAS caused an exception:", ex);
					//return description  to caller
					return LPWASLanguageCollection.getErrorText(language, "unexpected.error");
				}
				finally
				{
					if (File.Exists(_actCommandFile))
					{
						log.Debug("Clean up command file...");
						File.Delete(_actCommandFile);
					}
					if (File.Exists(_actResultFile))
					{
						log.Debug("Clean up result file...");
						File.Delete(_actResultFile);
					}
				}
			}
		}

		#endregion

		#region Private Functions
		private static void checkALGWASVersion(XmlDocument doc)
		{
			XmlNode resultVersion = doc.SelectSingleNode("//ResultVersion");
			if (resultVersion != null)
			{
				string reVersion = resultVersion.InnerText;
			
				// read main version up to the first dot
				string reAppVersion = SWUtil.getStrUpTo(reVersion,".","").Trim();

				string execVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				string exAppVersion = SWUtil.getStrUpTo(execVersion,".","").Trim();

				// An empty major part never matches, even when both sides are empty.
				if (reAppVersion == exAppVersion && !string.IsNullOrEmpty(exAppVersion))
					log.Debug("Base-Version of AS ("+execVersion+") and ALGWAS ("+reVersion+") is identical.");
				else
					throw new Exception("AS "+execVersion+" and ALGWAS "+reVersion+" can not be used together.");
			}
			else
			{
				throw new Exception("AS "+Assembly.GetExecutingAssembly().GetName().Version.ToString()+" can not use this version of ALGWAS."); 
			}

			XmlNode resultTicket = doc.SelectSingleNode("//ResultTicket");
			if(resultTicket!= null)
			{
				// Check Result-Ticket
				DateTime ticketStart = SWUtil.unscrambleTimestamp(resultTicket.InnerText,
					"<ALGWAS_RESULT_TICKET_KEY>",5);
				// Math.Abs makes the 240-minute window symmetric, so a ticket from the future is
				// rejected just like an old one.
				if (Math.Abs((ticketStart - DateTime.Now).TotalMinutes) > 240) {
					throw new Exception("The result file's ticket is not valid. "+
						"Probably a wrong version of ALGWAS is used!");
				} 
			}
		}
		
		/// <summary>
		/// Looks up a child by relative XPath and returns its text, or defaultValue when absent; an
		/// element that exists but is empty yields an empty string, not the default.
		/// </summary>
		private string ReadNode(XmlNode parent, string name, string defaultValue)
		{
			XmlNode node = parent.SelectSingleNode(name);
			if (node == null)
				return defaultValue;
			else
				return node.InnerText;
		}

		/// <summary>
		/// Returns the attribute value, or defaultValue when the attribute is missing.
		/// </summary>
		private string ReadAttribute (XmlNode parent, string name, string defaultValue)
		{
			XmlAttribute node = parent.Attributes[name];
			if (node == null)
				return defaultValue;
			else
				return node.Value;
		}

		/// <summary>
		/// Runs ASConfiguration.ALGWAS with the argument string and returns its exit code, or -1 if
		/// starting or reading fails; callers treat -1 like any other non-zero code.
		/// </summary>
		private int CallALGWAS (string paramList)
		{
			try{
				log.Debug("ALGWASWorker.CallALGWAS was called with: "+ASConfiguration.ALGWAS + " " + paramList);
				ProcessStartInfo startInfo=new ProcessStartInfo(ASConfiguration.ALGWAS, paramList);
				startInfo.WindowStyle=ProcessWindowStyle.Hidden;
				startInfo.UseShellExecute=false;
				// UseShellExecute must be false for RedirectStandardOutput to work; the captured
				// output is only logged.
				startInfo.RedirectStandardOutput=true;
				
				
				using(Process proc=new Process()){
					lock(lockALGWASObject){
						proc.StartInfo=startInfo;
						proc.Start();
						// Standard output is read to the end before WaitForExit, so the child
						// cannot block on a full pipe while this thread waits for it.
						string algOutput=proc.StandardOutput.ReadToEnd();
						proc.WaitForExit();
						int retcode=proc.ExitCode;
						log.Info("The ALGWAS returns "+retcode+": "+algOutput);
						return retcode;
					}
				}
			}catch(Exception ex){
				log.Error("ALGWASWorker.CallALGWAS caused an exception:", ex);
				return -1;
			}
		}
		#endregion

	}
}
