// Written for this build: what the first commit's code leaves to the application start (its Global.asax is not in the first commit).
using System;
using System.Web;
using log4net;
using SelvaLix.Impl;
using SelvaLix.service;

namespace MelriRa
{
    public class Global : HttpApplication
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Global));

        protected void Application_Start(object sender, EventArgs e)
        {
            log4net.Config.XmlConfigurator.Configure();
            ASConfiguration.Server = Server;
            if (!DatabaseUpdater.CheckDatabaseForEE(ASConfiguration.ConnectionString))
            {
                log.Error("The database could not be brought up to date.");
            }
            ASConfiguration.ObtainLicenceInfo();
            LanguageCollection.ReadLanguageFile(PelteLinMySQL.NET.SWUtil.getAppConfig("languagefile", "languages\\langConfig.xml", true));
            Application["wsworker"] = new WSWorker();
            log.Info("Admin application started.");
        }
    }
}
