/*
 * Builds license keys for a web project's modules and decodes stored keys into readable
 * descriptions. Each generator resolves the project's ProjectXML and module, passes the project
 * secure key and the caller's values to ActivationKeyBuilder, and treats an empty result as
 * failure. Errors are thrown inside each method's own try block and only logged. Callers therefore
 * get a status code, an empty string, or a dictionary holding an "**ERROR**" entry instead of an
 * exception. analyzeKeyForId loads a stored activation and passes its project name and key on to
 * analyzeKeyForProject. getUntilDate and getWebActivationStateFromString turn entered text into
 * the date and numeric state the builders expect.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MySql.Data.MySqlClient;
using Dapper;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Dynamic;
using log4net;
using System.Reflection;
using SelvaLix.service;
using SelvaLix.Domain.Entities;
using PelteLinMySQL.NET;
namespace SelvaLix.Impl
{
	/// <summary>
	/// All members are static and the constructor does nothing, so instances hold no state and the
	/// methods can be called in any order.
	/// </summary>
	public class KeyGeneration
	{
		public KeyGeneration()
		{
		}

		/// <summary>
		/// Create initial Unlock keys for an activation that will not allow any licenses.
		/// </summary>
		/// <param name="project">Project</param>
		/// <param name="module">Activation Module</param>
		/// <param name="instcode">installation code</param>
		/// <param name="usedCopyProtection">used CP mode</param>
		/// <param name="algkeys">AlgKeys to be filled into.</param>
		/// <returns></returns>
		public static int createActivationKeys(WebProject project, string module, 
			string instcode, int usedCopyProtection, ALGkeys algkeys)
		{
			// ret changes only when a check sets 3101 just before throwing, or on success (0). An
			// exception raised inside a called method, such as getProjectXML or the builder,
			// leaves 3998 as the returned value.
			int ret = 3998;
			try {
				log.Debug(string.Format("creating Unlock keys for 'product' {0} with instcode {1} of used code {2}...", module, instcode, usedCopyProtection));
				//PKeyGen config
				SelvaLix.Domain.Entities.PKeyGenConf pkey = project.ProductList.Find(x => x.ModuleID == module);
				// The module must have an entry in the project's ProductList. Without one there is
				// no key configuration, and the method returns 3101.
				if(pkey != null) {
					// Unlike the other generators, which use MainProjectXML, this method takes the
					// ProjectXML chosen by the product entry's idxPLicence. The secure key and
					// module come from that ProjectXML.
					ProjectXML pr = project.getProjectXML(pkey.idxPLicence);
					if (pr != null) {
						LPModule mod = pr.findModule(module);
						if (mod == null) {
							ret = 3101;
							throw new Exception(string.Format("In ProjectXML {0} the module {1} can not be found.", pr.ProjectName, module));
						}

						//Key for AS CP/Unlock
						string algkeyStr = new SelvaLix.service.ActivationKeyBuilder().BuildCopyProtectionKey(pr.ProjectSecureKey,
							usedCopyProtection, instcode);
						// The CP/Unlock key is added as KeyType 1 before any module key is built.
						// If it comes back empty, nothing is added and the result is 3101.
						if (!string.IsNullOrEmpty(algkeyStr)) {
							ALGkey algkey = new ALGkey();
							algkey.KeyType = 1;
							algkey.TheKey = algkeyStr;
							algkeys.Add(algkey);
						}
						else {
							ret = 3101;
							throw new Exception(string.Format("Error creating a CP/Unlock-key for module {0} and cptype {1}", module, usedCopyProtection));
						}

						//Additional Keys only if required
						if (pkey.KeyForModuleID) {
							//Additonal Key for License Provisioning Server
							log.Debug(string.Format("An additional module key is configured and will be prepared with the values: demo {0}, value {1} (abs. {2}), days {3} (abs. {4}), webActivation {5}...", 
								pkey.KeyWithDemo, 
								pkey.KeyWithValue == -999 ? mod.ValueAsInt : pkey.KeyWithValue,
								pkey.KeyWithAbsValue < 0 ? (mod.AbsoluteLics < 0 ? 0 : mod.AbsoluteLics) : pkey.KeyWithAbsValue,	//0 = not, 1 = abs., else = add.
								pkey.KeyWithDays < 0 ? (mod.Days < 0 ? 0 : 0) : pkey.KeyWithDays, 
								pkey.KeyWithAbsDays < 0 ? (mod.AbsoluteDays< 0 ? 0 : mod.AbsoluteDays) : pkey.KeyWithAbsDays,  //0 = not, 1 = abs., else = add.
								pkey.KeyWithWebActivation < 0 ? (mod.WebActivation < 0 ? 3 : mod.WebActivation) : pkey.KeyWithWebActivation)); //0=no 1=check required, 2 = already done, 3 = check but ignore errors
							// Each argument prefers the product setting and falls back to the
							// module only when that setting is negative; for the value, the marker
							// is -999. The absolute flags are true only when the chosen number is
							// exactly 1. For example, KeyWithAbsValue -1 with mod.AbsoluteLics 1
							// gives true, and with 2 gives false. A negative days setting yields
							// 0. A negative web-activation setting takes the module's value, or 3
							// if that is negative as well.
							string serialStr = new SelvaLix.service.ActivationKeyBuilder().BuildAdditionalModuleKeyForOnlineActivation(pr.ProjectSecureKey,
								module,
								pkey.KeyWithDemo,
								instcode,
								pkey.KeyWithValue == -999 ? mod.ValueAsInt : pkey.KeyWithValue,
								(pkey.KeyWithAbsValue < 0 ? (mod.AbsoluteLics < 0 ? 0 : mod.AbsoluteLics) : pkey.KeyWithAbsValue) == 1,
								pkey.KeyWithDays < 0 ? (mod.Days < 0 ? 0 : 0) : pkey.KeyWithDays, 
								(pkey.KeyWithAbsDays < 0 ? (mod.AbsoluteDays < 0 ? 0 : mod.AbsoluteDays) : pkey.KeyWithAbsDays) == 1,
								pkey.KeyWithWebActivation < 0 ? (mod.WebActivation < 0 ? 3 : mod.WebActivation) : pkey.KeyWithWebActivation);
							// The module key is added as KeyType 0 and carries the ModuleID. If
							// this step fails, the KeyType 1 key is already in algkeys while ret
							// is 3101, so callers must check ret and not the list.
							if (!string.IsNullOrEmpty(serialStr)) {
								ALGkey algkey = new ALGkey();
								algkey.KeyType = 0;
								algkey.TheKey = serialStr;
								algkey.ModuleID = module;
								algkeys.Add(algkey);
								ret = 0; //A Success
							}
							else {
								ret = 3101;
								throw new Exception(string.Format("Error creating an additional key for module {0}", module));
							}

						}
						else {
							// Without KeyForModuleID, the single CP/Unlock key is the whole
							// result.
							ret = 0; //A Success
						}
					}
					else {
						ret = 3101;
						throw new Exception(string.Format("For Module {0} there is no ProjectXML", module));
					}
				}
				else {
					ret = 3101;
					throw new Exception(string.Format("Key Generation for Module {0} seems not be configured", module));
				}
			}
			catch (Exception ex) {
				// Every failure path ends here and nothing is rethrown, so the returned code is
				// the caller's only signal.
				log.Error(string.Format("Error creating keys for an Activation"), ex);
			}
			return ret;
		}


		/// <summary>
		/// Generates a TamperDetection Key for an Installation
		/// </summary>
		/// <param name="project"></param>
		/// <param name="tamperDetectionType"></param>
		/// <param name="instCode"></param>
		/// <param name="additionalDays"></param>
		/// <param name="forceOnlineCheck">Flon must have a forceOnlineCheck</param>
		/// <param name="unlimitedInstallations">Flag must have Unlimited Installations</param>
		/// <returns></returns>
		public static string GenerateTamperDetectionKey(WebProject project, 
			string tamperDetectionType, string instCode, string additionalDays, bool forceOnlineCheck, bool unlimitedInstallations)
		{
			// Stays empty on any failure, including an unknown action, so callers must test for an
			// empty string.
			string algkey = string.Empty;
			try {
				log.Debug(string.Format("Generating Tamper Detection Key to {0} for instcode {1}, days={2}, forceOnlineCheck={3}, unlimited={4}...",
				tamperDetectionType,
				instCode,
				additionalDays,
				forceOnlineCheck,
				unlimitedInstallations));
				// The action is compared exactly and case-sensitively against four strings. Any
				// other value, null included, reaches the final else and is logged as an invalid
				// action.
				if (tamperDetectionType == "off") {
					algkey = new ActivationKeyBuilder().BuildTamperDetectionSwitchOffKey(project.MainProjectXML.ProjectSecureKey,
					instCode, forceOnlineCheck, unlimitedInstallations);
				}
				else if (tamperDetectionType == "on") {
					algkey = new ActivationKeyBuilder().BuildTamperDetectionSwitchOnKey(project.MainProjectXML.ProjectSecureKey,
					instCode, forceOnlineCheck, unlimitedInstallations);
				}
				else if (tamperDetectionType == "reset local") {
					// Only the two reset actions use additionalDays. The text is read through
					// strToIntDef with 0 as the default.
					algkey = new ActivationKeyBuilder().BuildTamperDetectionLocalResetKey(project.MainProjectXML.ProjectSecureKey, 
						SWUtil.strToIntDef(additionalDays, 0),
						instCode, forceOnlineCheck, unlimitedInstallations);
				}
				else if (tamperDetectionType == "reset global") {
					algkey = new ActivationKeyBuilder().BuildTamperDetectionGlobalResetKey(project.MainProjectXML.ProjectSecureKey,
						SWUtil.strToIntDef(additionalDays, 0),
						instCode, forceOnlineCheck, unlimitedInstallations);
				}
				else {
					throw new Exception(string.Format("'{0}' is no valid Action to generate a Tamper Detection Key.", tamperDetectionType));
				}
				// An empty builder result is logged as an error. algkey is still empty, so the
				// caller receives the same empty string as for any other failure.
				if(string.IsNullOrEmpty(algkey))
					throw new Exception(string.Format("A key can not be generated with this parameters."));
			}
			catch(Exception ex) {
				log.Error(string.Format("Error creating tamper detection key"), ex);
			}
			return algkey;
		}
		/// <summary>
		/// Generates a Serial Number for a QTY Module or Module
		/// </summary>
		/// <param name="project"></param>
		/// <param name="moduleId"></param>
		/// <param name="additionalLicenses"></param>
		/// <param name="additionalDays"></param>
		/// <param name="validUntilDay"></param>
		/// <param name="unlimitedInstallations"></param>
		/// <returns></returns>
		public static string GenerateSerialNumber(WebProject project, string moduleId,
			int additionalLicenses, string additionalDays, string validUntilDay, bool unlimitedInstallations)
		{
			// Empty on any failure, because the catch below swallows every error after logging it.
			string algkey = string.Empty;
			try {
				log.Debug(string.Format("Generating SerialNumber for project {5} and module {0}, lics={1}, days={2}, validUntil={3}, unlimited={4}...",
				moduleId,
				additionalLicenses,
				additionalDays,
				validUntilDay,
				unlimitedInstallations, project.Projectname));
				// Serial numbers always use the project's main ProjectXML and its secure key.
				ProjectXML projectXml = project.MainProjectXML;
				if (projectXml != null) {
					LPModule module = projectXml.findModule(moduleId);
					if (module != null) {
						// A module whose ModuleType is 4 is passed to BuildSerialKey as a true
						// flag. The until-date text goes through getUntilDate, so empty or
						// unparseable text becomes DateTime.MinValue.
						string serialKey = new ActivationKeyBuilder().BuildSerialKey(projectXml.ProjectSecureKey, module.ModuleType == 4, moduleId,
							additionalLicenses, SWUtil.strToIntDef(additionalDays, 0), getUntilDate(validUntilDay), unlimitedInstallations);
						if (!string.IsNullOrEmpty(serialKey)) {
							algkey = serialKey;
						}
						else
							throw new Exception(string.Format("A key can not be generated with this parameters."));
					}
					else
						throw new Exception(string.Format("Module {0} does not exist and therefore a key can not be generated.", moduleId));
				}
				else
					throw new Exception(string.Format("For Module {0} there is no ProjectXML and therefore a key can not be generated.", moduleId));
			}
			catch(Exception ex) {
				log.Error(string.Format("Error creating serial number"), ex);
			}
			return algkey;
		}
		/// <summary>
		/// convert a string like "+30" to a datetime and so on..
		/// </summary>
		/// <param name="validUntilDay"></param>
		/// <returns>minvalue if not found</returns>
		private static DateTime getUntilDate(string validUntilDay)
		{
			// ret is assigned only after a value has been computed successfully. Empty text, text
			// shorter than two characters after trimming (a lone "+" or "5"), unparseable text and
			// any exception all return MinValue.
			DateTime ret = DateTime.MinValue; //min value means da default value of max in AC
			try {
				if (!string.IsNullOrEmpty(validUntilDay)) {
					if (validUntilDay.Trim().Length >= 2) {
						// For "+30", the text after the plus sign is read as a day count, giving
						// the current local time plus 30 days, time of day included.
						if (validUntilDay.StartsWith("+")) {
							int days = SWUtil.strToIntDef(SWUtil.getStrFrom(validUntilDay, "+", "0"), 0);
							ret = DateTime.Now.AddDays((double)days);
						}
						else {
							// ISO form is tried first. DateTime.TryParse then reads any remaining
							// formats using the current culture.
							if (SWUtil.isISODate(validUntilDay)) {
								ret = SWUtil.getDateTimeFromISOString(validUntilDay);
							}
							else {
								DateTime idt;
								if (!DateTime.TryParse(validUntilDay, out idt)) {
								}
								else {
									ret = idt;
								}
							}
						}
					}
				}
			}
			catch(Exception ex) {
				// An exception here, for example AddDays with a day count outside the DateTime
				// range, is logged and leaves ret at MinValue.
				log.Error(string.Format("Error converting date"), ex);
			}
			// The interpretation is logged in every case, so a MinValue here shows the input was
			// not understood.
			log.Debug(string.Format("ValidUntilDay {0} could be interpreted as date {1}", validUntilDay, ret));
			return ret;
		}
		/// <summary>
		/// Generates an additional Key for a/d Licenses, Days, Validation
		/// </summary>
		/// <param name="project"></param>
		/// <param name="moduleId"></param>
		/// <param name="iAmount"></param>
		/// <param name="additionalDays"></param>
		/// <param name="validUntilDay"></param>
		/// <param name="onlineValidationRequired"></param>
		/// <param name="instCodeType"></param>
		/// <param name="instCode"></param>
		/// <param name="demoversion"></param>
		/// <param name="activationState"></param>
		/// <param name="unlimitedInstallations"></param>
		/// <param name="additionalLicencesFixed"></param>
		/// <param name="additionalDaysFixed"></param>
		/// <param name="isSerialnumber"></param>
		/// <returns></returns>
		public static string GenerateAdditionalKey(WebProject project, string moduleId,
			int iAmount, string additionalDays, string validUntilDay, 
			bool onlineValidationRequired, int instCodeType, string instCode,
			string demoversion, string activationState,
			bool unlimitedInstallations, bool additionalLicencesFixed, 
			bool additionalDaysFixed, bool isSerialnumber)
		{
			// Empty on any failure, for the same reason as the other generators.
			string algkey = string.Empty;
			try {
				log.Debug(string.Format("Generating Additional Key for project {12}, module {0}, lics={1}/{2}, days={3}/{4}, validUntil={5}, onlineValidation={6}, instcode={7}, demo={8}, activationstate={9}, unlimited={10}, isSerial={11}...",
					moduleId,
					iAmount,
					additionalLicencesFixed ? "abs" : "add",
					additionalDays,
					additionalDaysFixed ? "abs" : "add",
					validUntilDay,
					onlineValidationRequired,
					instCode,
					demoversion,
					activationState,
					unlimitedInstallations,
					isSerialnumber, project.Projectname));
				ProjectXML projectXml = project.MainProjectXML;
				if (projectXml != null) {
					LPModule module = projectXml.findModule(moduleId);
					if (module != null) {
						// Maps demoversion to the builder's number. Text accepted by isStrNo gives
						// 1, text accepted by isStrYes gives 2, and anything else gives 0. If both
						// matched, the full version (2) would win.
						bool isDemo = SWUtil.isStrNo(demoversion);
						bool isFullVersion = SWUtil.isStrYes(demoversion);
						// The two Fixed flags select absolute versus additive amounts, matching
						// the abs/add shown in the log above. activationState is reduced to a
						// number from 0 to 3 by getWebActivationStateFromString.
						string serialKey = new ActivationKeyBuilder().BuildStdActivationKey(projectXml.ProjectSecureKey,
							moduleId, module.ModuleType == 4, iAmount, additionalLicencesFixed,
							SWUtil.strToIntDef(additionalDays, 0), 
							additionalDaysFixed, 
							getUntilDate(validUntilDay),
							onlineValidationRequired, 
							instCode,
							isDemo || isFullVersion ? (isFullVersion ? 2 : 1) : 0, //0=keine 1=demo 2=fullversion
							getWebActivationStateFromString(activationState), 
							unlimitedInstallations, isSerialnumber);

						if (!string.IsNullOrEmpty(serialKey)) {
							algkey = serialKey;
						}
						else
							throw new Exception(string.Format("A key can not be generated with this parameters."));
					}
					else
						throw new Exception(string.Format("Module {0} does not exist and therefore a key can not be generated.", moduleId));
				}
				else
					throw new Exception(string.Format("For Module {0} there is no ProjectXML and therefore a key can not be generated.", moduleId));
			}
			catch (Exception ex) {
				log.Error(string.Format("Error creating an additional key"), ex);
			}
			return algkey;
		}
		/// <summary>
		/// Analyzes webactivation
		/// </summary>
		/// <param name="idWASActivation"></param>
		/// <param name="language"></param>
		/// <returns></returns>
		public static Dictionary<string, string> analyzeKeyForId(int idWASActivation, string language)
		{
			// Returned empty if an exception occurs before any entry is added.
			Dictionary<string, string> res = new Dictionary<string, string>();
			try {
				// A connection is opened for each call and disposed by the using block, whether or
				// not an error occurs.
				using (MySqlConnection conn = new MySqlConnection(ASConfiguration.ConnectionString)) {
					conn.Open();

					SelvaLix.Domain.Services.ASActivationService actService = new SelvaLix.Domain.Services.ASActivationService(conn);
					// The integer id selects at most the matching rows. A missing id gives an
					// empty aggregate, which is handled below.
					SelvaLix.Domain.Aggregates.ASActivationAggregate asas = actService.LoadByQuery(string.Format("SELECT * FROM tblWASActivation WHERE idWASActivation = {0}", idWASActivation), null);
					bool foundAll = true;

					if (foundAll) {
						// Each check runs only while every earlier check has passed. At most one
						// "**ERROR**" entry is added, so Add never meets a duplicate key.
						if(asas.Count == 0) {
							foundAll = false;
							res.Add("**ERROR**", LanguageCollection.getTextForID(language, 4098));
							log.Error(string.Format("There is no ASActivation with id {0}", idWASActivation));
						}
					}

					ASActivation act = null;
					if (foundAll) {
						act = asas[0];
						// A row with an empty Entrykey is reported as unusable and is not passed
						// on for analysis.
						if(string.IsNullOrEmpty(act.Entrykey)) {
							foundAll = false;
							res.Add("**ERROR**", LanguageCollection.getTextForID(language, 4099));
							log.Error(string.Format("Key of ASActivation with id {0} is empty and can not be used.", idWASActivation));
						}
					}
					if (foundAll) {
						// The dictionary is replaced by the one from analyzeKeyForProject, so that
						// method's errors or key description reach the caller unchanged.
						res = analyzeKeyForProject(act.Projectname, act.Entrykey, language);
					}
				}
				
			}
			catch (Exception ex) {
				log.Error(string.Format("Error analyzingKeyForId"), ex);
			}
			return res;
		}
		/// <summary>
		/// Analyzes the key from the parameters.
		/// </summary>
		/// <param name="project"></param>
		/// <param name="key"></param>
		/// <param name="language"></param>
		/// <returns></returns>
		public static Dictionary<string, string> analyzeKeyForProject(string project, string key, string language)
		{
			Dictionary<string, string> res = new Dictionary<string, string>();
			try {
				// The checks below run in order, and each runs only if all earlier ones passed.
				// This keeps the dictionary to a single "**ERROR**" entry with a localized text
				// chosen by id.
				bool foundAll = true;

				if (foundAll) {
					if(string.IsNullOrEmpty(key)) {
						foundAll = false;
						res.Add("**ERROR**", LanguageCollection.getTextForID(language, 4099));
						log.Error(string.Format("Key is empty and can not be used."));
					}
				}

				WebProject wp = null;
				if (foundAll) {
					// The project is looked up by name among all configured projects. An unknown
					// name adds the error text with the project name filled in.
					wp = ASConfiguration.AllProjects.findProject(project);
					if (wp == null) {
						foundAll = false;
						res.Add("**ERROR**", LanguageCollection.getTextForID(language, 4100, project));
						log.Error(string.Format("Project {0} can not be found", project));
					}
				}

				if (foundAll) {
					if(wp.MainProjectXML == null) {
						foundAll = false;
						res.Add("**ERROR**", LanguageCollection.getTextForID(language, 4101, project));
						log.Error(string.Format("Project Configuration for {0} can not be found", project));
					}
				}
				if (foundAll) {
					// A secure key is required because ExtractKey below decodes the key with it.
					if(string.IsNullOrEmpty(wp.MainProjectXML.ProjectSecureKey)) {
						foundAll = false;
						res.Add("**ERROR**", LanguageCollection.getTextForID(language, 4102, project));
						log.Error(string.Format("Can not find a PSK for project {0}.", project));
					}
				}

				if (foundAll) {
					ActivationKey actkey = new ActivationKey();
					// A return of 0 means the key decoded under this project's secure key. On
					// success the dictionary is replaced by the key's GUI description in the
					// requested language. On failure the key text itself is written to the error
					// log.
					int res0 = actkey.ExtractKey(key, wp.MainProjectXML.ProjectSecureKey);
					if(res0 == 0) {
						res = actkey.getKeyDescriptionForGUI(wp.MainProjectXML, language);
					}
					else {
						foundAll = false;
						res.Add("**ERROR**", LanguageCollection.getTextForID(language, 4103, project));
						log.Error(string.Format("Key {0} seems not to be a valid Activation Key for project {1}", key, project));
					}
				}
			}
			catch (Exception ex) {
				log.Error(string.Format("Error analyzingKeyForProject"), ex);
			}
			return res;
		}

		/// <summary>
		/// Turns a web-activation state given as a number or a word into 0 to 3. Numeric text
		/// outside that range, such as "5", becomes 0. Words are matched case-insensitively, so
		/// "Done" gives 2. Any unrecognised word gives 0.
		/// </summary>
		public static int getWebActivationStateFromString(string webactstr)
		{
			int ret = 0;
			if (SWUtil.isStringAnInteger(webactstr)) {
				ret = SWUtil.strToIntDef(webactstr, 0);
				if (ret < 0 || ret > 3)
					ret = 0;
			}
			else {
				switch (webactstr.ToLower()) {
					case "required":
						ret = 1;
						break;
					case "done":
						ret = 2;
						break;
					case "erroneous":
						ret = 3;
						break;
					default:
						ret = 0;
						break;
				}
			}
			return ret;
		}

		//Logger
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
