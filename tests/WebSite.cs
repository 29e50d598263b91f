/*
 * Hosts a real ASP.NET application in a new domain over a temporary site folder. The Host property
 * builds that folder once and returns a proxy to a WebSite living in the hosted domain. Calling
 * Get on that proxy stores the job and its argument in statics of the hosted domain and then
 * pushes one request for job.axd through the pipeline. The mapped Handler runs the job and records
 * its result, while the Request class collects the status, headers and body. The job, argument and
 * result are shared static fields, so only one Get can safely run at a time.
 */
using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;

// a real ASP.NET application domain over a temp site folder; Get runs a job inside one request to job.axd
// through the whole pipeline (session, filters, Response.End), with a worker request doing the web server's part
public class WebSite : MarshalByRefObject
{
    /// <summary>
    /// Reply is not MarshalByRefObject, so it must be serializable to travel back from the hosted
    /// domain by value.
    /// </summary>
    [Serializable]
    public class Reply
    {
        /// <summary>
        /// The status stays 200 unless the pipeline calls SendStatus.
        /// </summary>
        public int Status = 200;
        public string Headers = "", Result;
        public byte[] Body;
    }

    /// <summary>
    /// The GUID gives each test run its own site folder.
    /// </summary>
    public static readonly string Dir = Path.Combine(Path.GetTempPath(), "_m-site-" + Guid.NewGuid().ToString("N"));
    static WebSite host;
    static Func<string, string> job;
    static string arg, result;

    public static WebSite Host
    {
        get
        {
            // Only the first access builds the site; later accesses reuse the same host.
            if (host == null)
            {
                Directory.CreateDirectory(Path.Combine(Dir, "bin"));
                // The bin folder gets every file from the test folder, so the hosted domain can
                // load the "Tests" assembly named in the handler mapping.
                foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                {
                    File.Copy(file, Path.Combine(Dir, "bin", Path.GetFileName(file)));
                }
                File.WriteAllText(Path.Combine(Dir, "web.config"), @"<configuration>
  <appSettings><add key=""AppVersion"" value=""7"" /><add key=""LastUpdatedOn"" value=""Tue, 01 Dec 2026 10:00:00 GMT"" /></appSettings>
  <system.web><httpHandlers><add verb=""*"" path=""job.axd"" type=""WebSite+Handler, Tests"" /></httpHandlers></system.web>
</configuration>");
                // The returned object is a proxy, so Get runs inside the hosted domain, where
                // Handler reads the statics.
                host = (WebSite)ApplicationHost.CreateApplicationHost(typeof(WebSite), "/", Dir);
            }
            return host;
        }
    }

    public static string Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Dir, path)));
        File.WriteAllText(Path.Combine(Dir, path), text);
        return Path.Combine(Dir, path);
    }

    public Reply Get(Func<string, string> run, string value = "", string agent = "Mozilla/5.0 (X11; Linux x86_64) Chrome/120.0", byte[] cert = null)
    {
        job = run;
        arg = value;
        // Resetting result stops an earlier request's value from leaking into this one; it stays
        // null if the handler never runs.
        result = null;
        Request request = new Request(agent, cert);
        HttpRuntime.ProcessRequest(request);
        // Completion is signalled by EndOfRequest, and the wait is bounded at 30 seconds. On
        // timeout, whatever was collected so far is returned.
        request.Done.WaitOne(30000);
        request.Reply.Body = request.Body.ToArray();
        request.Reply.Result = result;
        return request.Reply;
    }

    public class Handler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable { get { return false; } }

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                result = job(arg);
            }
            catch (IOException ex)
            {
                // IOException messages are returned with a "!" prefix; any other exception
                // propagates into the pipeline.
                result = "!" + ex.Message;
            }
        }
    }

    class Request : SimpleWorkerRequest
    {
        public Reply Reply = new Reply();
        public MemoryStream Body = new MemoryStream();
        public ManualResetEvent Done = new ManualResetEvent(false);
        string agent;
        byte[] cert;

        /// <summary>
        /// Output goes to TextWriter.Null because the response overrides below capture everything.
        /// </summary>
        public Request(string agent, byte[] cert) : base("job.axd", "", TextWriter.Null)
        {
            this.agent = agent;
            this.cert = cert;
        }

        /// <summary>
        /// Only the User-Agent header is supplied; every other known header reads as absent.
        /// </summary>
        public override string GetKnownRequestHeader(int index) { return index == HeaderUserAgent ? agent : null; }
        /// <summary>
        /// Passing a certificate makes the request count as secure.
        /// </summary>
        public override bool IsSecure() { return cert != null; }
        public override byte[] GetClientCertificate() { return cert ?? new byte[0]; }
        public override void SendStatus(int statusCode, string statusDescription) { Reply.Status = statusCode; }
        /// <summary>
        /// Headers build up as "Name: value" lines, one line per header.
        /// </summary>
        public override void SendKnownResponseHeader(int index, string value) { Reply.Headers += GetKnownResponseHeaderName(index) + ": " + value + "\n"; }
        public override void SendUnknownResponseHeader(string name, string value) { Reply.Headers += name + ": " + value + "\n"; }
        public override void SendResponseFromMemory(byte[] data, int length) { Body.Write(data, 0, length); }
        public override void EndOfRequest() { Done.Set(); }
    }
}
