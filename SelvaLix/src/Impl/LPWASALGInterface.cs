using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using log4net;
using System.Reflection;
using SelvaLix.service;
using System.Xml;

using PelteLin.NET;

namespace SelvaLix.Impl
{
	/// <summary>
	/// Interface to Alternate Licence Generator ALG (aka ALG Server) 
	/// 
	/// The SerialNumber Generator calls the ALG by a process call and provide 
	/// settings by xml files. ALG generates the keys or file with the keys as output.
	/// 
	/// </summary>
	public class LPWASALGInterface
	{
		/// <summary>
		/// The logger for this class
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// to prevent multiple threads use the generator simultaneously
		private static Object lock_ALGObject = new Object();

		/// The project for which the key is generated
		private WebProject wpProject;

		/// The name of the application or server folder to which the generator writes the output/inputfiles
		private string sOutputDirectory;

		/// language for log and error outputfiles and key details
		private string sLanguage;

		/// The generated key
		private string sKeys;

		/// The name of the file which contains the generated keys written by the server
		private string sKeyFile;

		/// The name of the ALG exe
		private string sALG;

		/// The name of the logfile which contains informations about the generation process
		private string sLog;

		/// arguments 
		private string sModuleId;
		private string sInstCode;
		private string sOrderId;
		private string sValidUntilDay;
		private string sRegistrationName;
		private string sAdditionalDays;
		private string sDemoversion;
		private string sActivationState;
		private string sManufacturer;
		private string sTamperDetectionType;

		private int iAdditionalLicences;
		private int iInstCodeType;

		/// type of the last key generation
		private int iLastType;

		private bool bForceOnlineCheck;
		private bool bUnlimitedInstallations;
		private bool bAbsoluteValue;
		private bool bAbsoluteDays;
		private bool bMakeSerial;


		private const int KT_SerialNumber = 0;
		private const int KT_AdditionalKey = 1;
		private const int KT_Service = 2;
		private const int KT_WithoutCopyProtection = 3;
		private const int KT_TamperDetection = 4;

		/// <summary>
		/// Constructor of LPWASALGInterface
		/// </summary>
		/// <param name="prj"></param TargetProject for which the key has to be generated>
		/// <param name="OutputDirectory"></param> Folder to place input/output file from/for ALG generator>
		/// <param name="langauge"></param> The language to be used for outputfiles e.g. for log and error
		public LPWASALGInterface(WebProject prj, string outputDirectory, string langauge)
		{
			wpProject = prj;
			sOutputDirectory = SWUtil.fitPath(outputDirectory);
			sLanguage = langauge;
		}

		public int GenerateTamperDetectionKey(string tamperDetectionType, string registrationName, int instCodeType, string instCode, string additionalDays, bool forceOnlineCheck, bool unlimitedInstallations, ref string keys, ref string error) 
		{
			log.Debug("called GenerateTamperDetectionKey: " + tamperDetectionType + ", " + registrationName + ", " + instCodeType + ", " + instCode + ", " + forceOnlineCheck.ToString() + ", " + unlimitedInstallations.ToString());

			ALGkeys algkeys = new ALGkeys();
			return GenerateKey(
				"", 
				registrationName, 
				string.Empty, 
				KT_SerialNumber, 
				additionalDays, 
				string.Empty, 
				forceOnlineCheck, 
				instCodeType, 
				instCode, 
				string.Empty, 
				ref keys, 
				ref algkeys, 
				ref error, 
				KT_TamperDetection, 
				string.Empty, 
				unlimitedInstallations, 
				false, 
				string.Empty, 
				false,
				false,
				tamperDetectionType,
				false
			);
		}

		/// <summary>
		/// Function to generate a new serial number with the ALGGenerator
		/// </summary>
		/// <remarks>
		/// Arguments are passed as strings as the calling class has already made barrier checks
		/// and merged the figures with valid control characters for the Editcontrols
		/// </remarks>
		/// <param name="moduleID" type="string">module for wich the key is produced (e.g. 1FB92, 11B92)</param>
		/// <param name="registrationName" type="string">the name of the registration</param>
		/// <param name="orderID" type="string">the reference number of an order</param>
		/// <param name="additionalLicences" type="int">number of additional licences</param>
		/// <param name="additionalDays" type="string">number of additional days</param>
		/// <param name="validUntilDay" type="string">to which day the key should be valid</param>
		/// <param name="keys" type="string">reference parameter to return key details</param>
		/// <param name="error" type="string">reference parameter to return the error message</param>
		/// <returns>Integer value as error code</returns>
		public Int32 GenerateSerialNumber(string moduleId, string registrationName, string orderId, int additionalLicences, string additionalDays, string validUntilDay, ref string keys, ref string error, bool keyDetails, bool unlimitedInstallations)
		{
			log.Debug("called GenerateSerialNumber: " + moduleId + ", " + registrationName + ", " + additionalDays);

			ALGkeys algkeys = new ALGkeys();
			return GenerateKey(moduleId, registrationName, orderId, additionalLicences, additionalDays, validUntilDay, false, 0, string.Empty, string.Empty, ref keys, ref algkeys, ref error, KT_SerialNumber, "1", unlimitedInstallations, true, string.Empty, keyDetails,false,string.Empty,true);
		} // Procedure GenerateSerialNumer


		/// <summary>
		/// Function to generate an additional activation key with the ALGGenerator
		/// </summary>
		/// <remarks>
		/// Arguments are passed as strings as the calling class has already made barrier checks
		/// and merged the figures with valid control characters for the Editcontrols
		/// </remarks>
		/// <param name="moduleID" type="string">module for wich the key is produced (e.g. 1FB92, 11B92)</param>
		/// <param name="registrationName" type="string">the name of the registration</param>
		/// <param name="orderID" type="string">the reference number of an order</param>
		/// <param name="additionalLicences" type="int">number of additional licences</param>
		/// <param name="additionalDays" type="string">number of additional days</param>
		/// <param name="validUntilDay" type="string">to which day the key should be valid</param>
		/// <param name="forceOnlineCheck" type="boolean">forces Online Server Check</param>
		/// <param name="instCodeType" type="int">generic = -1/ licence bound = 0/ software bound = 1/ low = 2/ medium = 3/ high = 4/ ultra = 5</param>
		/// <param name="instCode" type="string">the installation code as clear text</param>
		/// <param name="demoversion" type="integer-Value">use only values 0,1,2 - In a demo version less functionality is available</param>
		/// <param name="keys" type="string">reference parameter to return key details</param>
		/// <param name="error" type="string">reference parameter to return the error message</param>
		/// <returns>Integer value as error code</returns>

		public Int32 GenerateAdditionalKey(string moduleId, string registrationName, string orderId, int additionalLicences, string additionalDays, string validUntilDay, bool forceOnlineCheck, int instCodeType, string instCode, string demoversion, ref string keys, ref string error, string activationState, bool unlimitedInstallations, bool absoluteValue, bool absoluteDays, bool makeSerial, bool keyDetails)
		{
			log.Debug("called GenerateAdditionalKey: " + moduleId + ", " + registrationName + ", " + additionalDays + ", " + validUntilDay + ", " + forceOnlineCheck.ToString() + ", " + instCodeType.ToString() + ", " + instCode);

			ALGkeys algkeys = new ALGkeys();
			return GenerateKey(moduleId, registrationName, orderId, additionalLicences, additionalDays, validUntilDay, forceOnlineCheck, instCodeType, instCode, demoversion, ref keys, ref algkeys, ref error, KT_AdditionalKey, activationState, unlimitedInstallations, absoluteValue, string.Empty, keyDetails,absoluteDays,string.Empty,makeSerial);
		} // Procedure GenerateAdditionalKey

		/// <summary>
		/// Function to generate an activation key for the service server with the ALGGenerator
		/// </summary>
		/// <remarks>
		/// Arguments are passed as strings as the calling class has already made barrier checks
		/// and merged the figures with valid control characters for the Editcontrols
		/// </remarks>
		/// <param name="moduleID" type="string">module for wich the key is produced (e.g. 1FB92, 11B92)</param>
		/// <param name="registrationName" type="string">the name of the registration</param>
		/// <param name="instCodeType" type="int">generic = -1/ licence bound = 0/ software bound = 1/ low = 2/ medium = 3/ high = 4/ ultra = 5</param>
		/// <param name="instCode" type="string">the installation code as clear text</param>
		/// <param name="keys" type="string">reference parameter to return key details</param>
		/// <param name="error" type="string">reference parameter to return the error message</param>
		/// <returns>Integer value as error code</returns>

		public Int32 GenerateKey4Service(string moduleId, string registrationName, int instCodeType, string instCode, ref ALGkeys algkeys, ref string error)
		{
			log.Debug("called GenerateAdditionalKey: " + moduleId + ", " + registrationName + ", " + instCodeType + ", " + instCode);
			string keys = "";
			return GenerateKey(moduleId, registrationName, registrationName, KT_SerialNumber, string.Empty, string.Empty, false, instCodeType, instCode, string.Empty, ref keys, ref algkeys, ref error, KT_Service, "3", false, false, string.Empty, false,false,string.Empty,false);
		}


		/// <summary>
		/// Function to generate an activation key without copy protection with the ALGGenerator
		/// </summary>
		/// <remarks>
		/// Arguments are passed as strings as the calling class has already made barrier checks
		/// and merged the figures with valid control characters for the Editcontrols
		/// </remarks>
		/// <param name="moduleID" type="string">module for wich the key is produced (e.g. 1FB92, 11B92)</param>
		/// <param name="registrationName" type="string">the name of the registration</param>
		/// <param name="keys" type="string">reference parameter to return key details</param>
		/// <param name="error" type="string">reference parameter to return the error message</param>
		/// <returns>Integer value as error code</returns>

		public Int32 GenerateActivationKeyWithoutCopyProtection(string moduleId, string registrationName,ref ALGkeys algkeys, ref string error, string manufacturer)
		{
			log.Debug("called GenerateActivationKeyWithoutCopyProtection: " + moduleId + ", " + registrationName + ", " + manufacturer);
			string keys = "";
			return GenerateKey(moduleId, registrationName, registrationName, KT_SerialNumber, string.Empty, string.Empty, false, 0, string.Empty, "no", ref keys, ref algkeys, ref error, KT_WithoutCopyProtection, "3", false, false, manufacturer, false,false,string.Empty,false);
		}

		/// <summary>
		/// Generate a key with ALG
		/// </summary>
		/// <remarks>
		/// </remarks>
		/// <returns>Integer value as error code</returns>

		private Int32 GenerateKey(string moduleId, string registrationName, string orderId, int additionalLicences, string additionalDays, string validUntilDay, bool forceOnlineCheck, int instCodeType, string instCode, string demoversion, ref string keys, ref ALGkeys algkeys, ref string error, int type, string activationState, bool unlimitedInstallations, bool absoluteValue, string manufacturer, bool keyDetails, bool absoluteDays,string tamperDetectionType, bool makeSerial)
		{
			int errorNo = 0;

			Process procALG;

			string sConfigFile;
			string sOrderFile;
			string sArguments;

			// The lock is static, so every instance shares it. Only one generator run at a time
			// may use the fixed file names in the output directory. The fields below are assigned
			// inside the lock so that the order and config writers read the values of this call.
			lock (lock_ALGObject)
			{
				try
				{
					sModuleId = moduleId;
					sRegistrationName = registrationName;
					sOrderId = orderId;
					sAdditionalDays = additionalDays;
					sValidUntilDay = validUntilDay;
					bForceOnlineCheck = forceOnlineCheck;
					iInstCodeType = instCodeType;
					sInstCode = instCode;
					// iLastType is kept after the call, so GenerateEmailLink can choose its
					// subject and body text from the last key type generated.
					iLastType = type;
					iAdditionalLicences = additionalLicences;
					sDemoversion = demoversion;
					sActivationState = activationState;
					bUnlimitedInstallations = unlimitedInstallations;
					bAbsoluteValue = absoluteValue;
					sManufacturer = manufacturer;
					bAbsoluteDays = absoluteDays;
					sTamperDetectionType = tamperDetectionType;
					bMakeSerial = makeSerial;


					// The order, config, key and log files have fixed names. Instances that share
					// an output directory overwrite each other's files, and the static lock keeps
					// those runs in sequence.
					sOrderFile = sOutputDirectory + "lpwasorder.xml";

					// WriteOrderFile reads the fields set above, so they must be assigned before
					// this call. If it returns false, the generator is not started and 3051 is
					// returned.
					if (WriteOrderFile(sOrderFile, type,keyDetails))
					{
						// Service and no-copy-protection keys come back as an XML file, which is
						// read into algkeys. All other key types come back as a text file of key
						// lines.
						if (type == KT_Service || type == KT_WithoutCopyProtection)
						{
							//ALG Server like output
							sKeyFile = sOutputDirectory + "algoutput.xml";
						}
						else
						{
							//SerialNumberServer like output
							sKeyFile = sOutputDirectory + "lpwassn.txt";
						}

						sALG = SWUtil.fitPath(wpProject.GeneratorPath) + wpProject.GeneratorApp;

						// Serial, additional and tamper-detection keys get a generated per-call
						// config. Service and no-copy-protection keys use the project's own
						// generator config as it stands.
						if( type == KT_SerialNumber || type == KT_AdditionalKey || type == KT_TamperDetection)
						{
							sConfigFile = sOrderFile.Replace("lpwasorder.xml", "config-autogen.xml");

							// If the config cannot be written, the generator still runs, with an
							// empty -c path. The failure then shows up as a non-zero exit code
							// rather than as an error here.
							if (!WriteConfigFile(wpProject, moduleId, sConfigFile, type, tamperDetectionType))
							{
								sConfigFile = "";
								log.Error("Unable to write config file!");
							}
						}
						else
							sConfigFile = SWUtil.fitPath(wpProject.GeneratorPath) + wpProject.GeneratorConfig;

						//Remove existing keyfile
						if (File.Exists(sKeyFile))
							File.Delete(sKeyFile);

						sLog = sOutputDirectory + "lpwassn.log";

						// All paths are quoted, so directories containing spaces stay single
						// arguments.
						sArguments = "-o \"" + sOrderFile + "\" -c \"" + sConfigFile + "\" -xk \"" + sKeyFile + "\" -l \"" + sLog + "\"";

						if (type == KT_Service || type == KT_WithoutCopyProtection)
						{
							sArguments += " -xml yes";
						}

						// A scrambled copy of the current time is passed along with the arguments.
						sArguments += " -tck " + SWUtil.scrambleTimestamp(DateTime.Now, "<TIMESTAMP_SCRAMBLE_KEY>", 5);

						ProcessStartInfo psiALG = new ProcessStartInfo(sALG, sArguments);
						psiALG.WindowStyle = ProcessWindowStyle.Hidden;
						// UseShellExecute must be false for standard output to be redirected.
						psiALG.UseShellExecute = false;
						psiALG.RedirectStandardOutput = true;
						psiALG.WorkingDirectory = SWUtil.fitPath(wpProject.GeneratorPath);

						procALG = new Process();
						procALG.StartInfo = psiALG;
						procALG.Start();
						
						// Standard output is read to the end before WaitForExit. If it were read
						// after, a child that filled the pipe buffer would block, and both
						// processes would wait forever.
						string output = procALG.StandardOutput.ReadToEnd();
						
						procALG.WaitForExit();
						// Exit code 0 is the only success. Even then, the result counts only when
						// the key file exists and can be read; otherwise 3012 is returned.
						if (procALG.ExitCode == 0)
						{
							//Call successfull, perhaps additional checks here
							if (File.Exists(sKeyFile))
							{
								log.Debug("Reading ALG result...");
								log.Debug("try to read keyfile '" + sKeyFile + "'");
								if (type == KT_Service || type == KT_WithoutCopyProtection)
								{
									algkeys = new ALGkeys();
									int ret = algkeys.readFromXML(sKeyFile);

									if (ret == 0)
									{
										log.Debug("ALG result successfully read.");
									}
									else
									{
										errorNo = 3012;
										log.Error("Can not read ALG results from file '" + sKeyFile + "'.");
									}
								}
								else
								{
									//reading generated keys
									StreamReader sr = new StreamReader(sKeyFile, Encoding.UTF7);
									// Each line read becomes one line of HTML; a blank line adds
									// only a <br/>. For example, the lines "A", "" and "B" give
									// "A<br/><br/>B<br/>".
									keys = "";
									string sTemp;

									while ((sTemp = sr.ReadLine()) != null)
									{
										if (sTemp != "")
											keys = keys + sTemp.ToString();
										keys = keys + "<br/>";
									}
									sr.Close();

									// The plain-text copy kept in sKeys is what GenerateEmailLink
									// inserts into the mail body.
									sKeys = keys.Replace("<br/>", "\r\n");
								}

							}
							else
							{
								log.Warn("No outputfile '" + sKeyFile + "' found!");
								errorNo = 3012;
							}
						}
						else
						{
							// The localized prefix depends on the key type. Service and
							// no-copy-protection keys get no prefix, only the exit-code text
							// below.
							errorNo = 3013;
							if (type == KT_SerialNumber )
								error = LanguageCollection.getTextForID(sLanguage, 329) + " ";
							else if (type == KT_AdditionalKey)
								error = LanguageCollection.getTextForID(sLanguage, 330) + " ";
							else if (type == KT_TamperDetection)
								error = LanguageCollection.getTextForID(sLanguage, 589) + " ";
							
							// These texts map the generator's exit codes 1 to 13. Any other code
							// becomes "unknown error".
							switch (procALG.ExitCode)
							{
								case 1: //no product
									error += "no product in product configuration";
									break;
								case 2: //cannot process product configuration file
									error += "product configuration could not be read. Check for a XML error";
									break;
								case 3: //no modules
									error += "no Modules for an project found";
									break;
								case 4: //ModuleLoadError
									error += "loading of module failed";
									break;
								case 5: //ModuleAsignError
									error += "inconsistent  product data";
									break;
								case 6: //ProductAsignError
									error += "inconsistent module data";
									break;
								case 7: //OrderProcessDataLoadError
									error += "order file could not be read. Check for a XML error";
									break;
								case 8: //OrderProcessProductlinkError
									error += "inconsistent order file";
									break;
								case 9: //OrderProcessError
									error += "order process failed";
									break;
								case 10: //OutputError
									error += "writing of files failed";
									break;
								case 11: //OpenTimeExpiredError
									error += "licence expired. Perhaps no of projects exhausted or necessary rights to write to this folder are missing.";
									break;
								case 12: //WrongArgumentsError
									error += "wrong count of arguments";
									break;
								case 13: //Licence too old error
									error += "Licence too old";
									break;
								default:
									error += "unknown error";
									break;
							}
						}

						//if ALG returns error, maybe there do not get closed...
						if (procALG.HasExited == false)
						{
							if (procALG.CloseMainWindow() == false)
							{
								procALG.Kill();
							}
						}
					}
					else
					{
						// Be aware : This error is thrown in case of exceptions safely converting the values
						error = LanguageCollection.getTextForID(sLanguage, 300);
						errorNo = 3051;
					}
				}
				catch (Exception e)
				{
					// Exceptions are turned into 3013 and a message, so callers always get an
					// error code instead of an exception.
					error = "Error while generating a key: " + e.Message;
					log.Error("Error while generating a key: ",e);
					errorNo = 3013;
				}
			}
			return errorNo;
		}

		/// <summary>
		/// Writes a configfile for ALG
		/// </summary>
		/// <param name="prj"></param current project>
		/// <param name="moduleId"></param main module of current project>
		/// <param name="sNewConfig"></param location to write>
		/// <param name="type"></param type of key to create>
		/// <returns>Boolean true if success</returns>
		private bool WriteConfigFile(WebProject prj, string moduleId, string sNewConfig, int type, string tamperDetectionType)
		{
			// sOldConfig is computed here but never read in this method.
			string sOldConfig = SWUtil.fitPath(prj.GeneratorPath) + prj.GeneratorConfig;
			bool iReturn = true;

			XmlDocument xmlConfig = new XmlDocument();

			try{
				// Tamper-detection keys use the project ID with the suffix "_TD" as their product.
				// WriteOrderFile must use the same ID, or the order and the config will not match.
				if (type == KT_TamperDetection)
				{
					XmlElement xmlConnector = xmlConfig.CreateElement("Connector");
					XmlElement xmlProduct = xmlConfig.CreateElement("Product");
					NewXMLElement(xmlConfig, xmlProduct, "ProductID", prj.ProjectID + "_TD");
					NewXMLElement(xmlConfig, xmlProduct, "ProductName", prj.ProjectDescription);
					NewXMLElement(xmlConfig, xmlProduct, "ProjectFilename", prj.productFilename);
					NewXMLElement(xmlConfig, xmlProduct, "ActivationKey", "yes");
					XmlElement xmlRunNumberKeys = xmlConfig.CreateElement("RunNumberKeys");
					XmlElement xmlRunNumberKey = xmlConfig.CreateElement("RunNumberKey");
					// Only "off", "on", "reset local" and "reset global" set a Type element. Any
					// other value writes the key with no Type.
					if (tamperDetectionType == "off")
					{
						NewXMLElement(xmlConfig, xmlRunNumberKey, "Type", "TamperDetectionOff");
					}
					else if (tamperDetectionType == "on")
					{
						NewXMLElement(xmlConfig, xmlRunNumberKey, "Type", "TamperDetectionOn");
					}
					else if (tamperDetectionType == "reset local")
					{
						NewXMLElement(xmlConfig, xmlRunNumberKey, "Type", "ResetLocalRunNumber");
					}
					else if (tamperDetectionType == "reset global")
					{
						NewXMLElement(xmlConfig, xmlRunNumberKey, "Type", "ResetGlobalRunNumber");

						// Only "reset global" passes Days. If it is empty, the generator's
						// standard is used.
						if (!string.IsNullOrEmpty(sAdditionalDays))
						{
							NewXMLElement(xmlConfig, xmlRunNumberKey, "Days", sAdditionalDays);
						}
						else
						{
							// keep standard
						}
					}
					NewXMLElement(xmlConfig, xmlRunNumberKey, "Active", "yes");
					NewXMLElement(xmlConfig, xmlRunNumberKey, "ForceOnlineCheck", bForceOnlineCheck ? "yes" : "no");
					NewXMLElement(xmlConfig, xmlRunNumberKey, "LocalReuse", bUnlimitedInstallations ? "yes" : "no");
					xmlRunNumberKeys.AppendChild(xmlRunNumberKey);
					xmlProduct.AppendChild(xmlRunNumberKeys);
					xmlConnector.AppendChild(xmlProduct);
					xmlConfig.AppendChild(xmlConnector);
					// Unlike the branch below, the existing file is not deleted before saving.
					// Save overwrites it.
					xmlConfig.Save(sNewConfig);
				}
				else
				{
					XmlElement xmlConnector = xmlConfig.CreateElement("Connector");
					XmlElement xmlProduct = xmlConfig.CreateElement("Product");
					xmlConnector.AppendChild(xmlProduct);
					xmlConfig.AppendChild(xmlConnector);
					NewXMLElement(xmlConfig, xmlProduct, "ProductID", moduleId);
					NewXMLElement(xmlConfig, xmlProduct, "ProductName", prj.ProjectDescription);
					NewXMLElement(xmlConfig, xmlProduct, "ProjectFilename", prj.productFilename);
					NewXMLElement(xmlConfig, xmlProduct, "LicenceFileID", "no");
					NewXMLElement(xmlConfig, xmlProduct, "LicenceFile", "no");
					NewXMLElement(xmlConfig, xmlProduct, "ActivationKey", "yes");
					NewXMLElement(xmlConfig, xmlProduct, "CreateCopyProtectionKey", "no");
					XmlElement xmlModules = xmlConfig.CreateElement("Modules");
					XmlElement xmlModule = xmlConfig.CreateElement("Module");
					NewXMLElement(xmlConfig, xmlModule, "ModuleNumber", moduleId);
					xmlModules.AppendChild(xmlModule);
					xmlProduct.AppendChild(xmlModules);

					// An empty demoversion leaves out the element, so the product's demo setting
					// stays in force.
					if (!string.IsNullOrEmpty(sDemoversion))
					{
						NewXMLElement(xmlConfig, xmlModule, "Demoversion", sDemoversion);
					}
					else
					{
						//keep ProductDemo setting
					}

					// Serial numbers always turn web activation on, and keys without copy
					// protection always turn it off. Other key types keep the module setting.
					if (type == KT_SerialNumber)
					{
						NewXMLElement(xmlConfig, xmlModule, "WebActivation", "1");
					}
					else if (type == KT_WithoutCopyProtection)
					{
						NewXMLElement(xmlConfig, xmlModule, "WebActivation", "0");
					}
					else
					{
						//keep ModuleLPW setting
					}

					if (type == KT_SerialNumber || type == KT_AdditionalKey)
					{
						NewXMLElement(xmlConfig, xmlModule, "LocalReuse", bUnlimitedInstallations ? "yes" : "no");
					}
					else
					{
						//keep ModuleLPW setting
					}

					NewXMLElement(xmlConfig, xmlModule, "ForceOnlineCheck", "no");
					NewXMLElement(xmlConfig, xmlModule, "CreateMultipleKeys", "no");
					// With FixedValue set to yes, Value below is taken as the licence count:
					// iAdditionalLicences for serial and additional keys.
					NewXMLElement(xmlConfig, xmlModule, "FixedValue", "yes");

					if (type == KT_SerialNumber || type == KT_AdditionalKey)
					{
						NewXMLElement(xmlConfig, xmlModule, "Value", iAdditionalLicences.ToString());
					}
					else
					{
						//keep ModuleLPW setting
					}

					if (File.Exists(sNewConfig))
						File.Delete(sNewConfig);

					xmlConfig.Save(sNewConfig);
				}
			}catch(Exception ex)
			{
				log.Error("Error in LPWASALGInterface.WriteConfigFile: ",ex);
				iReturn = false;
			}
			return iReturn;
		}

		/// <summary>
		/// Writes the orderfile necessary for ALG
		/// </summary>
		/// <param name="orderPath" type="string">path where the order shall be saved to</param>
		/// <param name="type" type="integer">indicates the type of order - 0: base key / 1: add key / 2: service server / 3: no copy protection / 4: tamper detection<param>
		/// <returns>Boolean as success flag</returns>
		/// 
		private bool WriteOrderFile(string orderPath, int type, bool keyDetails)
		{
			bool iReturn = true;
			
			try
			{
				XmlDocument xmlOrder = new XmlDocument();
				XmlDeclaration xmldecl;
				xmldecl = xmlOrder.CreateXmlDeclaration("1.0", "utf-8", null);
					
				XmlElement xmlOrder_LPOrder;
				xmlOrder_LPOrder = xmlOrder.CreateElement("LP-Order");

				xmlOrder.InsertBefore(xmldecl, xmlOrder.DocumentElement);
				xmlOrder.AppendChild(xmlOrder_LPOrder);

				XmlElement xmlOrder_LPOrder_OrderInformation;
				xmlOrder_LPOrder_OrderInformation = xmlOrder.CreateElement("OrderInformation");

				// Service, no-copy-protection and tamper-detection orders leave OrderInformation
				// empty. The element is still appended, because the order always has this section.
				if (type == KT_Service || type == KT_WithoutCopyProtection || type == KT_TamperDetection)
				{
				} 
				else
				{
					NewXMLElement(xmlOrder, xmlOrder_LPOrder_OrderInformation, "OrderID", sOrderId);
					NewXMLElement(xmlOrder, xmlOrder_LPOrder_OrderInformation, "PurchaseDate", System.DateTime.Now.ToString());
					// Text ID 331 gives the language name that the generator uses for key texts.
					NewXMLElement(xmlOrder, xmlOrder_LPOrder_OrderInformation, "KeyTextLanguage", LanguageCollection.getTextForID(sLanguage, 331));
					NewXMLElement(xmlOrder, xmlOrder_LPOrder_OrderInformation, "NoOfKeys", "1");
					if (keyDetails)
					{
						// KeyOutputStyle 1 asks the generator for key details and 0 for keys only.
						NewXMLElement(xmlOrder, xmlOrder_LPOrder_OrderInformation, "KeyOutputStyle", "1");
					}
					else {
						NewXMLElement(xmlOrder, xmlOrder_LPOrder_OrderInformation, "KeyOutputStyle", "0");
					}
				}
				xmlOrder_LPOrder.AppendChild(xmlOrder_LPOrder_OrderInformation);

				XmlElement xmlOrder_LPOrder_Product;
				xmlOrder_LPOrder_Product = xmlOrder.CreateElement("Product");
				NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "Quantity", "1");
				// SWME-8271
				if (type == KT_TamperDetection)
				{
					NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "ProductID", wpProject.ProjectID + "_TD");
				}
				else
				{
					NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "ProductID", WebFrontendHelper.AcquireModuleID(sModuleId));
				}

				if (type == KT_SerialNumber || type == KT_AdditionalKey || type == KT_TamperDetection)
				{
					// Days is always written for these three types, with an empty value sent as
					// "0".
					if (sAdditionalDays != "")
					{
						NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "Days", sAdditionalDays);
					}
					else
					{
						NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "Days", "0");
					}

					// Only additional keys let the caller choose whether days and licences are
					// absolute. An empty activation state defaults to WebActivation 3.
					if (type == KT_AdditionalKey) // as the SerialNumber Server only additional keys are absolute
					{
						if (bAbsoluteDays)
						{
							NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "AbsoluteDays", "yes");
						}else{
							NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "AbsoluteDays", "no");
						}

						if (bAbsoluteValue)
						{
							NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "AbsoluteLics", "yes");
						}else{
							NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "AbsoluteLics", "no");
						}

						if (sValidUntilDay != "")
						{
							NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "ValidUntilDay", sValidUntilDay);
						}

						if (string.IsNullOrEmpty(sActivationState))
						{
							NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "WebActivation", "3");
						}
						else
						{
							NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "WebActivation", sActivationState);
						}

						// bool.ToString writes "True" or "False" here, not "yes" or "no".
						NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "ForceOnlineCheck", bForceOnlineCheck.ToString());

						NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "MakeSerial", bMakeSerial.ToString());
					}
					else if (type == KT_SerialNumber)
					{
						// A serial number always sets an absolute licence count, web activation 1
						// and MakeSerial true, whatever the caller passed.
						NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "AbsoluteLics", "yes"); //always absolute
						NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "WebActivation", "1");
						NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "ForceOnlineCheck", string.Empty);
						NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "MakeSerial", "true");

						if (sValidUntilDay != "")
						{
							// this is for normal keys. If the customer wants a key valid for one month, ALG has to return an absolute date!
							NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "ValidUntilDay", sValidUntilDay);
							NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "AbsoluteDays", "no");
						}
						else
						{
							// With no end day, a non-zero day count is made absolute. With "0" or
							// empty, AbsoluteDays is left out.
							if (!string.IsNullOrEmpty(sAdditionalDays) && sAdditionalDays != "0")
							{
								NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "AbsoluteDays", "yes");
							}
						}
					}

				}
				else if (type == KT_WithoutCopyProtection)
				{
					NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "AbsoluteLics", "no");
					NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "WebActivation", "0");
					NewXMLElement(xmlOrder, xmlOrder_LPOrder_Product, "ForceOnlineCheck", string.Empty);
				}	
				xmlOrder_LPOrder.AppendChild(xmlOrder_LPOrder_Product);

				XmlElement xmlOrder_LPOrder_Registration;
				xmlOrder_LPOrder_Registration = xmlOrder.CreateElement("Registration");
				NewXMLElement(xmlOrder, xmlOrder_LPOrder_Registration, "RegistrationName", sRegistrationName);

				if (!string.IsNullOrEmpty(sManufacturer))
				{
					NewXMLElement(xmlOrder, xmlOrder_LPOrder_Registration, "Manufacturer", sManufacturer);
				}

				if (type == KT_SerialNumber)
				{
					// A serial number is written with CopyProtection -1 and a default installation
					// code, so it is not bound to any installation.
					NewXMLElement(xmlOrder, xmlOrder_LPOrder_Registration, "CopyProtection", "-1");
					NewXMLElement(xmlOrder, xmlOrder_LPOrder_Registration, "InstallationCode", WebFrontendHelper.InstCodeString("", "0"));
				}
				else if (type == KT_WithoutCopyProtection)
				{
					NewXMLElement(xmlOrder, xmlOrder_LPOrder_Registration, "CopyProtection", "0");
					NewXMLElement(xmlOrder, xmlOrder_LPOrder_Registration, "InstallationCode", WebFrontendHelper.InstCodeString("", "0"));
				}
				else if(type == KT_TamperDetection)
				{
					// Tamper-detection keys are bound (CopyProtection 1) only when an installation
					// code is given. Otherwise both elements are left out.
					if (!string.IsNullOrEmpty(sInstCode))
					{
						NewXMLElement(xmlOrder, xmlOrder_LPOrder_Registration, "CopyProtection", 1.ToString()); //use key bound
						NewXMLElement(xmlOrder, xmlOrder_LPOrder_Registration, "InstallationCode", sInstCode);
					}
				}
				else
				{
					NewXMLElement(xmlOrder, xmlOrder_LPOrder_Registration, "CopyProtection", iInstCodeType.ToString());
					NewXMLElement(xmlOrder, xmlOrder_LPOrder_Registration, "InstallationCode", sInstCode);
				}
				xmlOrder_LPOrder.AppendChild(xmlOrder_LPOrder_Registration);

				//Remove existing orderfile
				if (File.Exists(orderPath))
					File.Delete(orderPath);

				xmlOrder.Save(orderPath);

			}
			catch (Exception e)
			{
				log.Error("Error while writing order file: ",e);
				iReturn = false;
			}
			return iReturn;
		}

		/// <summary>
		/// Helper to produce a XML Element no log content on error
		/// </summary>
		/// <param name="xmlDoc"></param> The Document the element is appended to>
		/// <param name="parent"></param> The parent element of the new child>
		/// <param name="name"></param> The name of the XML element>
		/// <param name="value"></param> The value of the XML element>
		private void NewXMLElement(XmlDocument xmlDoc, XmlElement parent, string name, string value)
		{
			// If creating the element throws (for example, an invalid name), the exception is not
			// caught here. Only failures while appending are logged and swallowed, which leaves
			// the element out of the document.
			XmlElement xmlNew = xmlDoc.CreateElement(name);

			try {
				XmlText xmlText = xmlDoc.CreateTextNode(value);	
				parent.AppendChild(xmlNew);
				xmlNew.AppendChild(xmlText);
			}catch(Exception ex)
			{
				log.Error("Error while creating XMLElement: ", ex);
			}
		}

		/// <summary>
		/// Pass additional fields to the generator
		/// </summary> 
		/// <returns>Boolean as success flag</returns>
		private bool PrepareALGInfo()
		{
			bool bReturn = true;

			//please test if the files exists
			//program exit might occur otherwise

			if (!File.Exists(SWUtil.fitPath(wpProject.GeneratorPath) + wpProject.GeneratorApp))
			{
				bReturn = false;
			}

			if (bReturn && !File.Exists(SWUtil.fitPath(wpProject.GeneratorPath) + wpProject.GeneratorConfig))
			{
				bReturn = false;
			}

			return bReturn;
		}

		/// <summary>
		/// Generate the Emaillink with the correct parameters
		/// </summary> 
		/// <returns>The string of the created mailto-link</returns>

		public string GenerateEmailLink()
		{
			string sSubject, sBody;
			string sTo = "the.customer@company.example";

			if (iLastType == KT_SerialNumber)
			{
				log.Debug("GenerateEmailLink after generating a serial number");
				sSubject = wpProject.ProjectID + ": " + LanguageCollection.getTextForID(sLanguage, 327);
				sBody = LanguageCollection.getTextForID(sLanguage, 1002);
			}
			else
			{
				log.Debug("GenerateEmailLink after generating an additional key");
				sSubject = wpProject.ProjectID + ": " + LanguageCollection.getTextForID(sLanguage, 328);
				sBody = LanguageCollection.getTextForID(sLanguage, 1003);
			}
			// sKeys is set only by serial, additional and tamper-detection runs. After a service
			// run, or before any run, it keeps its earlier value, which may be null.
			sBody = sBody.Replace("[GeneratedKey]", sKeys);
			// The body is URL-encoded so that the CRLF line breaks from sKeys survive in the
			// mailto link. The subject is not encoded.
			sBody = WebFrontendHelper.NormalizeString2URL(sBody); // To allow \r\n to be in the mail body

			return "mailto:" + sTo + "?subject=" + sSubject + "&body=" + sBody;
		}
	}
}
