using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using _m;

// calls of the library in an application domain whose app.config has other appSettings
// (ConfigurationManager.AppSettings can't be changed under Mono, and a domain outside ASP.NET loses them
// once System.Web starts, as HttpUtility in the SMS call does: each such call gets a new domain)
public class Settings : MarshalByRefObject
{
    public static Settings With(string key, string value)
    {
        string config = File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
        string path = Path.GetTempFileName();
        File.WriteAllText(path, Regex.Replace(config, "key=\"" + key + "\" value=\"[^\"]*\"", "key=\"" + key + "\" value=\"" + value + "\""));
        AppDomain domain = AppDomain.CreateDomain(key + value, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = path });
        return (Settings)domain.CreateInstanceAndUnwrap(typeof(Settings).Assembly.FullName, typeof(Settings).FullName);
    }

    // the SMS gateway's fixed address reaches the stand-in through the proxy setting
    public string Sms(int proxyPort, string number)
    {
        IWebProxy site = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + proxyPort);
        try
        {
            return _SmsAPI.SendInstantSMSUsingBS(number, "hello there");
        }
        finally
        {
            WebRequest.DefaultWebProxy = site;
        }
    }

    public string Mail(string to)
    {
        return _WebPage.SendMessage(to, "site@example.com", "Hi", "<b>body</b>", "sent");
    }
}
