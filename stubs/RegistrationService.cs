// Stand-in for the device-registration web service that DeviceRegistration posts to. A small HTTP
// server on 127.0.0.1 (first free port in 18400-18499) answering POST /api/login with the form
// fields username, date, Password and mode. "Register" records the username and answers
// {"Status":"OK",...}; registering a recorded username again answers "AlreadyRegistered".
// "Print" answers OK only for a recorded username.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;

namespace MelreLor.Stubs
{
    public class RegistrationService : IDisposable
    {
        HttpListener listener;
        readonly HashSet<string> registered = new HashSet<string>();
        readonly List<string> answers = new List<string>();

        public RegistrationService()
        {
            for (int port = 18400; ; port++)
            {
                listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try
                {
                    listener.Start();
                    Url = "http://127.0.0.1:" + port;
                    break;
                }
                catch (Exception) when (port < 18499)
                {
                }
            }
            listener.BeginGetContext(OnRequest, null);
        }

        /// <summary>The address to type into the window.</summary>
        public string Url { get; private set; }

        /// <summary>Each request answered, as "mode username status".</summary>
        public string[] Answers
        {
            get { lock (registered) return answers.ToArray(); }
        }

        void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(ar);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return; // stopped
            }

            if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/api/login")
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }

            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            var form = HttpUtility.ParseQueryString(body);
            string username = form["username"] ?? "", mode = form["mode"];
            string status;
            lock (registered)
            {
                if (mode == "Register")
                    status = registered.Add(username) ? "OK" : "AlreadyRegistered";
                else if (mode == "Print")
                    status = registered.Contains(username) ? "OK" : "NotRegistered";
                else
                    status = "UnknownMode";
                answers.Add(mode + " " + username + " " + status);
            }

            byte[] answer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Status = status, Data = username, Date = DateTime.Now }));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>Run on its own (see README): prints its address and serves until Enter.</summary>
        public static void Main()
        {
            using (RegistrationService service = new RegistrationService())
            {
                Console.WriteLine(service.Url);
                Console.ReadLine();
            }
        }
    }
}
