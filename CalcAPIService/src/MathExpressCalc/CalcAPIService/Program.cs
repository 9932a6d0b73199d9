/*
 * Runs a one-thread HTTP loop on localhost at the configured port. For each request it reads the
 * body as a string and passes it to CompileService, choosing the method by path, then writes the
 * result back as JSON. The data folder and session id are set from app settings before the
 * listener starts, so they are in place for every call. An exception from either method becomes a
 * 500 whose body is the serialized message. An unknown path becomes a 404 whose body is JSON null.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using Jalnovik.EDS.ExcelAddIn.Core.RestClientPoxy;
using Velririx.EDS.Services.PlatformClient;

namespace Jalnovik.EPD.CompileService
{
    /// <summary>
    /// 编译服务的启动: POST /GetMathParam 及 /CompileBussinessData, JSON进出
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var settings = ConfigurationManager.AppSettings;
            // The setting is combined with the application base directory, so a relative value
            // such as Data resolves under the executable's folder.
            DBServiceClient.Instance.DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings["PlatformDataFolder"]);
            Session.SessionId = settings["SessionId"];
            var service = new CompileService();
            var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", settings["Port"]));
            listener.Start();
            Console.WriteLine("Listening on " + string.Join(" ", listener.Prefixes));
            while (true)
            {
                // GetContext blocks until the next request. Each request is finished before the
                // loop asks for another, so a slow compile delays every later caller.
                var context = listener.GetContext();
                object answer = null;
                try
                {
                    // The whole body is read as text with the reader's default UTF-8 decoding and
                    // is handed to the service unparsed.
                    string json = new StreamReader(context.Request.InputStream).ReadToEnd();
                    if (context.Request.Url.AbsolutePath == "/GetMathParam")
                    {
                        answer = service.GetMathParam(json);
                    }
                    else if (context.Request.Url.AbsolutePath == "/CompileBussinessData")
                    {
                        answer = service.CompileBussinessData(json);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    answer = ex.Message;
                }
                try
                {
                    // Whatever answer holds is serialized, so a 404 is written as null and an
                    // error is written as a JSON string.
                    byte[] buffer = Encoding.UTF8.GetBytes(serializer.Serialize(answer));
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // If building or writing the response throws, Abort drops the connection and
                    // the loop goes on to the next request.
                    context.Response.Abort();
                }
            }
        }
    }
}
