// Stand-in for the remote DMS REST system that ManagedCSharp talks to; the real DMS can't be had here.
// Usage: DmsStandIn.exe <port> <client id> <client secret>. It listens on 127.0.0.1 and prints each request.
// Its data are two plain text files beside it: OpenWorkOrders.txt (one "order" or "order.job" a line)
// and Transactions.txt (each stored transaction body, one a line).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DmsStandIn
{
    static class Program
    {
        static readonly HashSet<string> issuedTokens = new HashSet<string>();
        static readonly string openWorkOrdersFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OpenWorkOrders.txt");
        static readonly string transactionsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Transactions.txt");

        static void Main(string[] args)
        {
            string clientId = args[1];
            string clientSecret = args[2];
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("DMS stand-in listening on http://127.0.0.1:" + args[0] + "/");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                string body;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + " " + body);

                string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
                int statusCode = 200;
                object answer;
                if (request.HttpMethod == "POST" && path[0] == "token")
                {
                    NameValueCollection form = HttpUtility.ParseQueryString(body);
                    if (form["client_id"] == clientId && form["client_secret"] == clientSecret)
                    {
                        string token = Guid.NewGuid().ToString("N");
                        issuedTokens.Add(token);
                        answer = new { access_token = token };
                    }
                    else
                    {
                        statusCode = 400;
                        answer = new { error = "invalid_client", error_description = "Unknown client id or secret" };
                    }
                }
                else if (!issuedTokens.Contains((request.Headers["Authorization"] ?? "").Replace("Bearer ", "")))
                {
                    statusCode = 401;
                    answer = new { error = "invalid_token" };
                }
                else if (request.HttpMethod == "GET" && path.Length == 5 && path[1] == "workorders" && path[3] == "jobs")
                    answer = ValidateJob(path[2], path[4]);
                else if (request.HttpMethod == "POST" && path.Length == 2 && path[1] == "transactions")
                    answer = StoreTransaction(body);
                else
                {
                    statusCode = 404;
                    answer = new { error = "not_found" };
                }

                byte[] response = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.StatusCode = statusCode;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(response, 0, response.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Job "NA" asks for the order alone: it is open when any line names it. Otherwise the
        /// line "order.job" must be there.
        /// </summary>
        static object ValidateJob(string workOrder, string jobNo)
        {
            bool isOpen = jobNo == "NA" ? OrderIsOpen(workOrder) : File.ReadAllLines(openWorkOrdersFile).Contains(workOrder + "." + jobNo);
            string name = "Work order " + workOrder + (jobNo == "NA" ? "" : " job " + jobNo);
            return isOpen ? new { status = "Open", description = name + " is open" } : new { status = "Unknown", description = name + " is not open" };
        }

        static bool OrderIsOpen(string workOrder)
        {
            return File.ReadAllLines(openWorkOrdersFile).Any(line => line.Split('.')[0] == workOrder);
        }

        static object StoreTransaction(string body)
        {
            JObject transaction = JObject.Parse(body);
            string transactionNo = (string)transaction["transactionNo"];
            string workOrder = (string)transaction["workOrder"];
            if (!OrderIsOpen(workOrder))
                return new { status = "Rejected", description = "Work order " + workOrder + " is not open" };

            bool stored = File.Exists(transactionsFile) && File.ReadAllLines(transactionsFile).Any(line => (string)JObject.Parse(line)["transactionNo"] == transactionNo);
            if (stored)
                return new { status = "Duplicate", description = "Transaction " + transactionNo + " is already stored" };

            File.AppendAllText(transactionsFile, transaction.ToString(Formatting.None) + Environment.NewLine);
            return new { status = "Stored", description = "Transaction " + transactionNo + " stored" };
        }
    }
}
