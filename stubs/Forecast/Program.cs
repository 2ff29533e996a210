// Replacement of the Forecast calendar server that ForecastConnector calls: an HttpListener on
// the prefix given, answering the login and the two calendar calls. Weeks run Monday to Sunday
// and are coded by ISO year and week (2026W50); periods are the calendar months (P12).
// Usage: Forecast.exe <prefix such as http://127.0.0.1:58480/> <login> <password>
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Forecast
{
    public static class Program
    {
        private static readonly Regex CalendarCall =
            new Regex(@"^/api/calendar/(?<call>getPeriodByDate|getPByDate)/(?<date>\d{4}-\d{2}-\d{2})$");

        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Forecast listening on " + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Answer(context, args[1], args[2]);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context, string login, string password)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            object answer = null;
            if (request.HttpMethod == "POST" && path == "/api/auth/login")
            {
                var body = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
                var valid = (string)body["login"] == login && (string)body["password"] == password;
                answer = new { error = !valid };
            }
            var match = CalendarCall.Match(path);
            if (request.HttpMethod == "GET" && match.Success)
            {
                var date = DateTime.ParseExact(match.Groups["date"].Value, "yyyy-MM-dd", null);
                answer = match.Groups["call"].Value == "getPByDate" ? Month(date) : Week(date);
            }
            if (answer == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static object Week(DateTime date)
        {
            var monday = date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
            // The ISO week belongs to the year of its Thursday.
            var thursday = monday.AddDays(3);
            var week = (thursday.DayOfYear - 1) / 7 + 1;
            return new
            {
                fullCode = $"{thursday.Year}W{week:00}",
                year = thursday.Year,
                period = date.Month,
                week,
                weekStart = new { date = monday },
                weekEnd = new { date = monday.AddDays(6) }
            };
        }

        private static object Month(DateTime date)
        {
            var start = new DateTime(date.Year, date.Month, 1);
            return new
            {
                code = $"P{date.Month}",
                start = new { date = start },
                end = new { date = start.AddMonths(1).AddDays(-1) }
            };
        }
    }
}
