/*
 * Sends a text message as an HTTP GET to an SMS gateway, using an account ID and password read
 * from application settings and decrypted. The recipient number is normalized by
 * ValidIndianprifix, and all values are URL-encoded into the query string. The result is "sucess:"
 * plus the gateway's response body, or "failed:" plus the exception message, so no exception
 * reaches the caller.
 */
using System;
using System.Net;
using System.IO;
using System.Web;
using System.Configuration;

namespace _m
{
    public class _SmsAPI
    {
        public static string SendInstantSMSUsingBS(string strRecip, string strMsgText)
        {
            return SendSMSUsingBS(strRecip, strMsgText);
        }

        private static string SendSMSUsingBS(string strRecip, string strMsgText)
        {
            string resp = "";
            try
            {
                //Enter ID and Password

                string id = "";
                string pwd = "";
                // The ID and the password go through different helpers, DecryptString and Decrypt,
                // so each setting must be stored in the form its own helper reads.
                id = _Security.DecryptString(ConfigurationManager.AppSettings["bsid"]);
                pwd = _Security.Decrypt(ConfigurationManager.AppSettings["bsa"]);

                strRecip = ValidIndianprifix(strRecip);
                // scheduled message to be sent on  
                String strScheduledAt = "";
                string url = null;

                url = "http://www.businesssms.co.in/SMS.aspx/";
                url = url + "?ID=" + HttpUtility.UrlEncode(id);
                url = url + "&Pwd=" + HttpUtility.UrlEncode(pwd);
                url = url + "&PhNo=" + HttpUtility.UrlEncode(strRecip);
                url = url + "&Text=" + HttpUtility.UrlEncode(strMsgText);
                if (strScheduledAt != "")
                {
                    url = url + "&ScheduleAt=" + HttpUtility.UrlEncode(strScheduledAt);
                }


                using (StreamReader reader = new StreamReader(WebRequest.Create(new Uri(url)).GetResponse().GetResponseStream()))
                {
                    string outresult = reader.ReadToEnd();

                    resp = "sucess:" + outresult;
                }
            }
            catch (Exception exx)
            {
                resp = "failed:" + exx.Message;
            }
            return resp;
        }
        /// <summary>
        /// Trims the number first. A value longer than 10 characters that starts with +91 loses
        /// every +, and a value of exactly 10 characters gets 91 in front, so both 1234567890 and
        /// +911234567890 become 911234567890. Anything else, such as 01234567890, is returned
        /// trimmed but otherwise unchanged.
        /// </summary>
        public static string ValidIndianprifix(string mobile)
        {
            mobile = mobile.Trim();
            if (mobile.Length > 10)
            {
                if (mobile.StartsWith("+91"))
                {
                    mobile = mobile.Replace("+", "");
                }
            }
            else if (mobile.Length == 10)
            {
                mobile = "91" + mobile;
            }
            return mobile;
        }
    }
}
