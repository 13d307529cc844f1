using System;
using System.IO;
using System.Xml;
using System.Configuration;
using System.Reflection;
using log4net;
using SelvaLix.service;
using PelteLinMySQL.NET;
using System.Web;
using System.Xml.Schema;
using Path = System.IO.Path;
using SelvaLix.Impl;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.Services;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Extensions;
using SelvaLix.Domain.Repositories;

namespace MelriRa
{
	/// <summary>
	/// Outgoing mail settings for one Instance of the settings file. A Port of -1 means no usable
	/// port was read.
	/// </summary>
	public class EmailSetting
	{
		// log4net
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private string sSender;
		private string sServer;
		private string sAccount;
		private string sPassword;
		private int iPort;

		public string Sender
		{
			get { return sSender; }
			set { sSender = value; }
		}

		public string Server
		{
			get { return sServer; }
			set { sServer = value; }
		}

		public string Account
		{
			get { return sAccount; }
			set { sAccount = value; }
		}

		public string Password
		{
			get { return sPassword; }
			set { sPassword = value; }
		}

		public int Port
		{
			get { return iPort; }
			set { iPort = value; }
		}

		public EmailSetting()
		{
			sSender = "";
			sServer = "";
			sAccount = "";
			sPassword = "";
			// -1 marks the port as unknown, so WriteConfiguration leaves the stored port as it is.
			iPort = -1;
		}

		/// <summary>
		/// Read configuration
		/// </summary>
		/// <returns></returns>
		public Boolean ReadConfiguration()
		{
			// Returns false after logging any failure. Fields read before the failure keep their
			// new values, and the later ones keep their old values.
			Boolean bstatus = true;

			log.Debug("EmailSettings.ReadConfiguration called...");
			XmlDocument xmldoc = new XmlDocument();

			// open EmailSetting.xml
			string sFilePath = PelteLinMySQL.NET.SWUtil.getAppConfig("EmailSettingsFile", @"pagecontent\EmailSettings.xml", true);

			try
			{
				// Hosted setups always load the file as plain XML. Only on-premise installs try to
				// decrypt it.
				if (ASConfiguration.IsHosting)
				{
					// file is open
					xmldoc.Load(sFilePath);
				}
				else
				{
					// to avoid crypted instances file overwriting by an installation / update 
					// do encryption test here too. we can ignore exception in case of
					// open instances file.
					bool bIsOpenFile = false;
					// Plain XML is tried first. A missing EmailSettings root is taken as a sign of
					// encryption, so this exception is only logged.
					try
					{
						// here we try to read file as open xml file
						xmldoc.Load(sFilePath);

						// check if it is a instances file
						XmlNode node = xmldoc.SelectSingleNode("EmailSettings");
						if (node == null)
							throw new Exception(String.Format("Not a valid EmailSettings file. it may be encrypted..."));

						log.Debug(String.Format("On premise installation uses an open EmailSettings file"));
						bIsOpenFile = true;
					}
					catch (Exception ex)
					{
						log.Info(String.Format("EmailSettings seems to be encrypted"), ex);
					}

					// The file text goes through Decrypt, and the result must parse as XML. Any
					// failure here is rethrown, and the outer handler turns it into false.
					if (!bIsOpenFile)
					{
						// if file is readable with above method, file is open and we do nothing.
						// if file is crypted we have to decrypt it now
						try
						{
							string doc = File.ReadAllText(sFilePath);

							// local installation
							xmldoc.LoadXml(doc.Decrypt());
						}
						catch (Exception)
						{
							log.Error(String.Format("EmailSettings file {0} seems not to be decryptable", sFilePath));
							throw;
						}
					}
				}

				// set instance
				string sInstance = ConfigurationManager.AppSettings["EmailSettingsInstance"];

				// find instance
				XmlNodeList instances = xmldoc.GetElementsByTagName("Instance");
				XmlNode instance = null;
				XmlNode attribute = null;

				// An empty instance name takes the first Instance, and a name that matches none
				// also falls back to the first. A missing app setting is null, not empty, so it
				// goes through the search.
				if (instances.Count > 0)
				{
					if (sInstance == "")
					{
						// take first instance if no instance is specified
						instance = instances[0];
					}
					else
					{
						// find instance
						for (int i = 0; i < instances.Count; i++)
						{
							// Every Instance checked before the match must carry a name attribute,
							// or the lookup throws and the read fails.
							if (instances[i].Attributes["name"].Value == sInstance)
							{
								// here is the instance we want
								instance = instances[i];
								break;
							}
						}

						if (instance == null)
							instance = instances[0];
					}

					// read email settings
					attribute = instance.SelectSingleNode("SMTPServer");
					if (attribute == null)
						throw new Exception("no node SMTPServer found in email settings file!");
					sServer = attribute.InnerText;

					// read email settings
					attribute = instance.SelectSingleNode("SMTPPort");
					if (attribute == null)
						throw new Exception("no node SMTPPort found in email settings file!");
					// A non-numeric or empty port becomes -1 instead of failing the whole read.
					try
					{
						iPort = Convert.ToInt32(attribute.InnerText);
					}
					catch (Exception)
					{
						iPort = -1;
					}

					// read email settings
					attribute = instance.SelectSingleNode("SMTPAccount");
					if (attribute == null)
						throw new Exception("no node SMTPAccount found in email settings file!");
					sAccount = attribute.InnerText;

					// read email settings
					attribute = instance.SelectSingleNode("SMTPPassword");
					if (attribute == null)
						throw new Exception("no node SMTPPassword found in email settings file!");
					sPassword = attribute.InnerText;

					// read email settings
					attribute = instance.SelectSingleNode("ResponseSenderAddress");
					if (attribute == null)
						throw new Exception("no node ResponseSenderAddress found in email settings file!");
					sSender = attribute.InnerText;
				}
				else
				{
					throw new Exception("no instances found in email settings file!");
				}
			}
			catch (Exception exc)
			{
				bstatus = false;
				log.Error("Error in EmailSettings.ReadConfiguration: ", exc);
			}
			return bstatus;
		}

		/// <summary>
		/// Write configuration
		/// </summary>
		/// <returns></returns>
		public Boolean WriteConfiguration()
		{
			// Loads and saves the file as plain XML with no Decrypt step, so a file that does not
			// parse makes this return false.
			Boolean bstatus = true;

			try
			{
				XmlDocument xmldoc = new XmlDocument();
				string sFilePath = PelteLinMySQL.NET.SWUtil.getAppConfig("EmailSettingsFile", @"pagecontent\EmailSettings.xml", true);
				// file is open
				xmldoc.Load(sFilePath);

				// set instance
				string sInstance = ConfigurationManager.AppSettings["EmailSettingsInstance"];

				// find instance
				XmlNodeList instances = xmldoc.GetElementsByTagName("Instance");
				XmlNode instance = null;
				XmlNode attribute = null;

				// Nodes are changed only in memory, and the file is saved once all five were
				// found. A missing node therefore leaves the file on disk unchanged.
				if (instances.Count > 0)
				{
					if (sInstance == "")
					{
						// take first instance if no instance is specified
						instance = instances[0];
					}
					else
					{
						// find instance
						for (int i = 0; i < instances.Count; i++)
						{
							if (instances[i].Attributes["name"].Value == sInstance)
							{
								// here is the instance we want
								instance = instances[i];
								break;
							}
						}

						if (instance == null)
							instance = instances[0];
					}

					// read email settings
					attribute = instance.SelectSingleNode("SMTPServer");
					if (attribute == null)
						throw new Exception("no node SMTPServer found in email settings file!");
					attribute.InnerText = sServer;

					// read email settings
					attribute = instance.SelectSingleNode("SMTPPort");
					if (attribute == null)
						throw new Exception("no node SMTPPort found in email settings file!");
					// only write port if we got a proper number
					if (iPort != -1)
						attribute.InnerText = iPort.ToString();

					// read email settings
					attribute = instance.SelectSingleNode("SMTPAccount");
					if (attribute == null)
						throw new Exception("no node SMTPAccount found in email settings file!");
					attribute.InnerText = sAccount;

					// read email settings
					attribute = instance.SelectSingleNode("SMTPPassword");
					if (attribute == null)
						throw new Exception("no node SMTPPassword found in email settings file!");
					attribute.InnerText = sPassword;

					// read email settings
					attribute = instance.SelectSingleNode("ResponseSenderAddress");
					if (attribute == null)
						throw new Exception("no node ResponseSenderAddress found in email settings file!");
					attribute.InnerText = sSender;

					// save document
					xmldoc.Save(sFilePath);
				}
				else
				{
					throw new Exception("no instances found in email settings file!");
				}
			}
			catch (Exception exc)
			{
				bstatus = false;
				log.Error("Error in EmailSettings.ReadConfiguration: ", exc);
			}
			return bstatus;
		}
	}
}
