/*
 * Gets the current and an earlier calendar period from a web service and keeps the last good pair
 * in an XML file beside the assembly. GetPeriod creates one HttpClient, logs in once and then
 * calls GetPeriodImpl twice. Each call makes two GET requests and merges the week and period
 * replies into a JDEPeriod. The async helpers are waited on with .Result, and
 * ConfigureAwait(false) lets their continuations run without the caller's context. A filled result
 * overwrites the cache file. An empty one is replaced by the cached copy, and either one must pass
 * IsCorrect before it is returned.
 */
using System;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Brarovo.Framework.Common;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;

namespace Brarovo.Integration.JDE
{
    /// <summary>
    /// JSON shape of the period reply; its dates arrive as nested objects, not plain strings.
    /// </summary>
    public class CalendarPeriod
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("start")]
        public CalendarDate Start { get; set; }

        [JsonProperty("end")]
        public CalendarDate End { get; set; }
    }

    /// <summary>
    /// Wrapper for the nested {"date": ...} objects used by both calendar replies.
    /// </summary>
    public class CalendarDate
    {
        [JsonProperty("date")]
        public DateTime Date;
    }

    public class ForecastConnector
    {
        private static readonly LogWrapper logWrapper = new LogWrapper(typeof(ForecastConnector));

        private readonly string url;
        private readonly string login;
        private readonly string pass;
        private readonly string filePath;

        /// <summary>
        /// How many days back GetPeriod goes to find the date of the previous period.
        /// </summary>
        public const int MaxAmendmentValue = 2;

        public ForecastConnector(string url, string login, string pass)
        {
            this.url = url;
            this.login = login;
            this.pass = pass;
            // CodeBase is a URI, and LocalPath turns it into a file system path, so the cache file
            // sits in the assembly's folder.
            filePath = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            filePath = Path.GetDirectoryName(filePath);
            // GetDirectoryName returns null for a root path. filePath then stays null, so the
            // FileStream calls in the serialize helpers throw and are only logged.
            if (filePath != null)
            {
                filePath = Path.Combine(filePath, "JDEPeriod.xml");
            }
        }

        [CanBeNull]
        public JDEPeriods GetPeriod(DateTime dateTime)
        {
            JDEPeriods periods = new JDEPeriods();
            // The extra second moves an exact midnight back one more day. At 10:00 on day D,
            // prevDt is 09:59:59 on D-2 and prevDate is D-2; at 00:00 on D, prevDt is 23:59:59 on
            // D-3 and prevDate is D-3.
            var prevDt = dateTime.AddDays(-MaxAmendmentValue).AddSeconds(-1);
            var prevDate = prevDt.Date;
            using (var httpClient = new HttpClient())
            {
                // The session cookie or state from Login lives in this HttpClient, so both period
                // requests must use the same instance.
                if (Login(httpClient).Result)
                {
                    periods.Current = GetPeriodImpl(httpClient, dateTime);
                    periods.Previous = GetPeriodImpl(httpClient, prevDate);
                }
                else
                {
                    logWrapper.Log.Error("Couldn't login");
                }
            }
            // A fresh result overwrites the cache. Otherwise the cached copy is used, and that is
            // null if the file is missing or unreadable.
            if (!periods.IsEmpty)
            {
                SerializePeriod(periods);
            }
            else
            {
                periods = DeserializePeriod<JDEPeriods>();
            }
            // Cached data can be stale, so both paths must pass the same IsCorrect check against
            // the two dates; a failure returns null.
            if (periods != null && !periods.IsEmpty && periods.IsCorrect(dateTime, prevDate))
            {
                return periods;
            }
            return null;
        }

        /// <summary>
        /// Any failure (missing file, null path, bad XML) is logged and yields null, so callers
        /// only need a null check.
        /// </summary>
        private T DeserializePeriod<T>() where T : class
        {
            T result = null;
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                using (var fsSource = new FileStream(this.filePath, FileMode.Open, FileAccess.Read))
                {
                    result = (T)serializer.Deserialize(fsSource);
                }
            }
            catch (Exception e)
            {
                logWrapper.Log.Error("Couldn't deserialize settings", e);
            }
            return result;
        }

        private void SerializePeriod(JDEPeriods periods)
        {
            try
            {
                var serializer = new XmlSerializer(periods.GetType());
                // FileMode.Create truncates an existing file, so each successful fetch replaces
                // the whole cache.
                using (var fsSource = new FileStream(this.filePath, FileMode.Create, FileAccess.Write))
                {
                    serializer.Serialize(fsSource, periods);
                }
            }
            catch (Exception e)
            {
                logWrapper.Log.Error("Couldn't serialize settings", e);
            }
        }

        [CanBeNull]
        private JDEPeriod GetPeriodImpl(HttpClient httpClient, DateTime dateTime)
        {
            JDEPeriod result = null;
            logWrapper.Log.InfoFormat("GetAsync - {0}", url);
            try
            {
                // Only the date part goes into the URL, so any time of day has no effect on the
                // lookup.
                string dateTimeText = dateTime.Date.ToString("yyyy-MM-dd");
                string weekUrl = $"{url}/api/calendar/getPeriodByDate/{dateTimeText}";
                var calendarWeek = this.GetAsync<CalendarWeek>(httpClient, weekUrl).Result;
                if (calendarWeek != null)
                {
                    string periodUrl = $"{url}/api/calendar/getPByDate/{dateTimeText}";
                    var calendarPeriod = this.GetAsync<CalendarPeriod>(httpClient, periodUrl).Result;
                    if (calendarPeriod != null)
                    {
                        result = new JDEPeriod
                        {
                            FullCode = calendarWeek.FullCode,
                            Code = calendarPeriod.Code,
                            Year = calendarWeek.Year,
                            Start = calendarPeriod.Start.Date,
                            End = calendarPeriod.End.Date,
                            WeekStart = calendarWeek.Start.Date,
                            WeekEnd = calendarWeek.End.Date
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                logWrapper.Log.ErrorFormat("GetAsync - {0}", ex);
            }
            return result;
        }

        private async Task<bool> Login(HttpClient client)
        {
            string postUrl = $"{url}/api/auth/login";
            // The anonymous object produces a JSON body with the properties "login" and
            // "password".
            var content = new StringContent(JsonConvert.SerializeObject(new { login, password = pass }), Encoding.UTF8, "application/json");
            logWrapper.Log.InfoFormat("Auth url: {0}", postUrl);
            HttpResponseMessage postResponse;
            try
            {
                postResponse = await client.PostAsync(postUrl, content).ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                // An unreachable server is a failed login, so GetPeriod falls back to the cache.
                logWrapper.Log.Error($"Auth failed: {ex.Message}");
                return false;
            }
            string responseText = await postResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
            var result = JsonConvert.DeserializeObject<ForecastAuthResult>(responseText);
            logWrapper.Log.InfoFormat("Auth content: {0}", responseText);
            // A success status alone is not enough, because the body's error flag can also reject
            // the login.
            if (!postResponse.IsSuccessStatusCode || result.Error)
            {
                logWrapper.Log.Error($"Auth status code: {postResponse.StatusCode}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// A non-success status gives null; transport errors are not caught here, so they reach
        /// GetPeriodImpl's catch.
        /// </summary>
        private async Task<T> GetAsync<T>(HttpClient client, string requestUrl) where T : class
        {
            logWrapper.Log.InfoFormat("Post url: {0}", requestUrl);
            var response = await client.GetAsync(requestUrl).ConfigureAwait(false);
            string responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            logWrapper.Log.InfoFormat("Content: {0}", responseText);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<T>(responseText);
            }
            logWrapper.Log.Error($"Status code: {response.StatusCode}");
            return null;
        }
    }

    /// <summary>
    /// Not bound to JSON; it is only built in GetPeriodImpl and written to or read from the XML
    /// cache.
    /// </summary>
    public class JDEPeriod
    {
        public string FullCode { get; set; }

        public string Code { get; set; }

        public int Year { get; set; }

        public DateTime WeekStart { get; set; }

        public DateTime WeekEnd { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }

    public class ForecastAuthResult
    {
        [JsonProperty("error")]
        public bool Error { get; set; }
    }

    /// <summary>
    /// Only FullCode, Year and the week bounds are copied into JDEPeriod; Period and Week are read
    /// but not used here.
    /// </summary>
    public class CalendarWeek
    {
        [JsonProperty("fullCode")]
        public string FullCode { get; set; }

        [JsonProperty("year")]
        public int Year { get; set; }

        [JsonProperty("period")]
        public int Period { get; set; }

        [JsonProperty("week")]
        public int Week { get; set; }

        [JsonProperty("weekStart")]
        public CalendarDate Start { get; set; }

        [JsonProperty("weekEnd")]
        public CalendarDate End { get; set; }
    }
}
