/*
 * Exports sales, stock balances, weekly banking tender data and employee records from the local
 * entity store into external databases through NHibernate sessions. ExportManual is the entry
 * point and runs under a lock. Depending on its flags it runs the JDE branch, then weekly banking,
 * then employees. Export calls it in automatic mode with the current time. The JDE branch walks
 * forward one day at a time, fetching forecast periods and writing sales records, then inventory
 * records, for whole or month-split weeks. Failures are caught per branch and collected in
 * IntegrationErrors instead of being thrown, and automatic runs advance JdeDate, WbDate and
 * LastUserRevision for the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentNHibernate.Conventions;
using Brarovo.Data;
using Brarovo.Export;
using Brarovo.Framework.Common;
using Brarovo.Framework.Data;
using Brarovo.Integration.JDE.Dtos;
using BrarovoExport.Core;
using Brarovo.Integration.JDE.Settings;
using Brarovo.UI.Common.BackgroundTask;

namespace Brarovo.Integration.JDE.Engine
{
    /// <summary>
    /// Keeps state between runs: LastUserRevision, JdeDate and WbDate mark how far exports have
    /// progressed, and IntegrationErrors gathers failures. All of them change only while
    /// ExportManual holds lockObject.
    /// </summary>
    public class ExportManager
    {
        /// <summary>
        /// The same value goes to both JDE convertors, so sales and stock records are built with
        /// one setting.
        /// </summary>
        private const int LineNum = 100000;

        private static readonly LogWrapper logWrapper = new LogWrapper(typeof(ExportManager));

        private readonly IWorkerState workerState;
        private readonly ExportSettings settings;

        private readonly SalesToJdeConvertor salesConvertor;
        private readonly InventoryToJdeConvertor invConvertor;
        private readonly SalesToWbConvertor wbConvertor;
        private readonly ForecastConnector forecastConnector;
        /// <summary>
        /// Shared by both JDE convertors. TryJdeImportByWeek and TryJdeImportByDay call SetPeriod
        /// on it before each sales and inventory pair, so the period last set applies to the
        /// records built next.
        /// </summary>
        private readonly JdeRecordCreator jdeRecordCreator;

        /// <summary>
        /// Serializes whole export runs, so the convertors' state and the progress properties are
        /// never touched by two runs at once.
        /// </summary>
        private readonly object lockObject = new object();

        public ExportManager(ExportSettings settings, int lastUserRevision, List<TenderTypeInfo> tenderTypes, IWorkerState state)
        {
            // Created once here and only appended to afterwards, so errors from earlier runs stay
            // in the list.
            IntegrationErrors = new List<Exception>();
            this.settings = settings;
            workerState = state;

            jdeRecordCreator = new JdeRecordCreator();
            salesConvertor = new SalesToJdeConvertor(jdeRecordCreator, LineNum);
            invConvertor = new InventoryToJdeConvertor(jdeRecordCreator, LineNum);
            wbConvertor = new SalesToWbConvertor(tenderTypes);
            forecastConnector = new ForecastConnector(settings.ForecastUrl, settings.ForecastLogin, settings.ForecastPass);
            LastUserRevision = lastUserRevision;
        }

        public int LastUserRevision { get; private set; }

        public DateTime JdeDate { get; private set; }

        public DateTime WbDate { get; private set; }

        public List<Exception> IntegrationErrors { get; private set; }

        public void ExportManual(
            DateTime nextJde,
            DateTime fromWb,
            DateTime to,
            bool ignoreNotClosedSessions,
            bool exportJde,
            bool exportWb,
            bool exportEmployee,
            bool manual = true)
        {
            logWrapper.Log.InfoFormat("Start exporting automatically - {0}", !manual);
            lock (lockObject)
            {
                // One loader per run, shared by the JDE and weekly banking branches.
                var loader = new DataLoader(workerState);
                if (exportJde)
                {
                    logWrapper.Log.InfoFormat("JDE exporting: next date after = {0}, now = {1}", nextJde, to);
                    ExportJde(loader, nextJde, to, manual);
                }

                if (exportWb)
                {
                    logWrapper.Log.Info("Weekly banking exporting");
                    // The end of the range is stretched to the last second of the day of `to`. For
                    // example, a `to` of 14:30 on some day becomes 23:59:59 of that same day.
                    ExportWbBySales(loader, fromWb, to.Date.AddDays(1).AddSeconds(-1), ignoreNotClosedSessions, manual);
                    // Convertor warnings are joined into a single exception and recorded as a
                    // warning, so they reach IntegrationErrors without an error log entry.
                    if (wbConvertor.WarningsList.Any())
                    {
                        AddError(new Exception(string.Join(Environment.NewLine, wbConvertor.WarningsList)), true);
                    }
                }

                if (exportEmployee)
                {
                    logWrapper.Log.Info("Employees exporting");
                    ExportEmployee();
                }
            }
            logWrapper.Log.Info("Finish exporting");
        }

        public void Export(DateTime fromJde, DateTime fromWb, bool ignoreNotClosedSessions)
        {
            // Automatic mode: all three branches run, the range ends now, and because manual is
            // false both JdeDate and WbDate are advanced.
            ExportManual(fromJde, fromWb.Date, DateTime.Now, ignoreNotClosedSessions, true, true, true, false);
        }

        /// <summary>
        /// Warnings skip the error log but are still collected, so callers see them alongside real
        /// failures.
        /// </summary>
        private void AddError(Exception ex, bool warning = false)
        {
            if (!warning)
            {
                logWrapper.Log.Error(ex.Message, ex);
            }

            IntegrationErrors.Add(ex);
        }

        private void ExportJde(DataLoader loader, DateTime from, DateTime to, bool manual = false)
        {
            if (from > to)
            {
                logWrapper.Log.InfoFormat("Skip exporting from - {0}, until - {1}", to, from);
                return;
            }
            try
            {
                // Turns a midnight date into the last second of that day, e.g. 00:00 becomes
                // 23:59:59 of the same day.
                Func<DateTime, DateTime> setEndDayFunc = dt => dt.AddDays(1).AddSeconds(-1);
                JDEPeriods periods = null;

                // Dates advance by whole days from the midnight of `from`. Periods are fetched
                // again only once currentDate passes the cached current week's WeekEnd, so there
                // is one forecast call per week rather than per day.
                for (var currentDate = from.Date; currentDate <= to;)
                {
                    if (periods == null || periods.Current.WeekEnd < currentDate)
                    {
                        logWrapper.Log.InfoFormat("Get periods for {0} date", currentDate);
                        periods = forecastConnector.GetPeriod(currentDate);
                    }

                    // Without a period nothing more can be exported, so the loop stops and JdeDate
                    // stays at the last day that completed.
                    if (periods == null)
                    {
                        logWrapper.Log.InfoFormat("Period by {0} date not found", currentDate);
                        break;
                    }

                    // The week step runs first. A failure there skips the day step through
                    // short-circuit evaluation and ends the loop, so later days are not exported
                    // past a failed one.
                    if (!TryJdeImportByWeek(loader, currentDate, periods, setEndDayFunc)
                        || !TryJdeImportByDay(loader, currentDate, periods, setEndDayFunc))
                    {
                        break;
                    }

                    currentDate = currentDate.AddDays(1);

                    if (!manual)
                    {
                        // JdeDate points to the next day at the hour of `from`, with minutes
                        // dropped. For example, with `from` at 06:30, finishing day D gives D+1
                        // 06:00. The value is set after each successful day, and only in automatic
                        // runs.
                        JdeDate = currentDate.AddHours(from.Hour);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the forecast call, ends the loop and is
                // recorded. JdeDate keeps the value from the last completed day.
                AddError(ex);
            }
        }

        private bool TryJdeImportByWeek(DataLoader loader, DateTime date, JDEPeriods periods, Func<DateTime, DateTime> setEndDayFunc)
        {
            // Не загружаем заранее, только в первые 2-3 дня недели
            var amendmentValue = (date - periods.Current.WeekStart).Days;
            // amendmentValue counts whole days since the current week's start, e.g. a date two
            // days after WeekStart gives 2. The previous period is exported again only while that
            // count is within ForecastConnector.MaxAmendmentValue.
            if (amendmentValue <= ForecastConnector.MaxAmendmentValue)
            {
                jdeRecordCreator.SetPeriod(periods.Previous.FullCode, periods.Previous.Code);
                var beginDay = periods.Previous.WeekStart;

                // When the previous week crosses a month boundary, the range starts at the first
                // day of WeekEnd's month. The part in the older month is exported separately by
                // TryJdeImportByDay.
                if (beginDay.Month != periods.Previous.WeekEnd.Month)
                {
                    beginDay = new DateTime(periods.Previous.WeekEnd.Year, periods.Previous.WeekEnd.Month, 1);
                }

                // Sales are written before inventory. If sales fail, inventory is not attempted
                // and false stops the day loop.
                if (!ExportSalesJde(loader, beginDay, setEndDayFunc.Invoke(periods.Previous.WeekEnd), amendmentValue)
                    || !ExportByInventory(loader, beginDay, setEndDayFunc.Invoke(periods.Previous.WeekEnd), amendmentValue))
                {
                    logWrapper.Log.WarnFormat("Export was failed");
                    return false;
                }
            }
            else
            {
                logWrapper.Log.InfoFormat("Skip import by week - {0} current day with {1} amendment value", date, amendmentValue);
            }

            return true;
        }

        private bool TryJdeImportByDay(DataLoader loader, DateTime date, JDEPeriods periods, Func<DateTime, DateTime> setEndDayFunc)
        {
            // Runs only on days 1–3 of a month, giving amendmentValue 0, 1 and 2. With 0 the
            // export methods do not load existing JDE records.
            var amendmentValue = date.Day - 1;
            if (date.Day.In(1, 2, 3))
            {
                JDEPeriod period = null;
                // The current week is preferred when it spans two months, otherwise the previous
                // week is used. If neither spans a month boundary, nothing is exported and the
                // method returns true.
                if (periods.Current.WeekStart.Month != periods.Current.WeekEnd.Month)
                {
                    period = periods.Current;
                }
                else if (periods.Previous.WeekStart.Month != periods.Previous.WeekEnd.Month)
                {
                    period = periods.Previous;
                }

                if (period != null)
                {
                    jdeRecordCreator.SetPeriod(period.FullCode, period.Code);

                    // endDay is the last day of the month before WeekEnd's month. For example, a
                    // week from the 29th of a 31-day month to the 4th of the next gives a range
                    // from WeekStart to the 31st at 23:59:59.
                    var endDay = new DateTime(period.WeekEnd.Year, period.WeekEnd.Month, 1).AddDays(-1);
                    if (!ExportSalesJde(loader, period.WeekStart, setEndDayFunc.Invoke(endDay), amendmentValue)
                        || !ExportByInventory(loader, period.WeekStart, setEndDayFunc.Invoke(endDay), amendmentValue))
                    {
                        logWrapper.Log.WarnFormat("Export was failed");
                        return false;
                    }
                }
            }
            else
            {
                logWrapper.Log.InfoFormat("Skip import by day - {0} current day with {1} amendment value", date, amendmentValue);
            }

            return true;
        }

        private void ExportEmployee()
        {
            try
            {
                // Only employee users changed since LastUserRevision are read, so each run picks
                // up new or edited users incrementally.
                var users = EntityManager.INSTANCE.GetAll<User>()
                    .Where(u => u.Employee && u.Revision > LastUserRevision)
                    .ToList();
                var employees = new List<EmployeeRecord>();
                logWrapper.Log.Info(string.Format("Starting export employees - {0}, by departments {2}, revision - {1}.",
                    users.Count, LastUserRevision, settings.UserDepartments.JoinWithComma()));

                // One timestamp is shared by every record in the batch.
                var insertDate = DateTime.Now;
                // Users with no first name, last name or main role are skipped. Users whose
                // preferred department is null or not in UserDepartments are dropped by
                // IsUserExported.
                foreach (var user in users.Where(e => e.FirstName != null && e.LastName != null && e.MainRole != null))
                {
                    var dep = user.GetPreferredDepartment();

                    if (IsUserExported(dep))
                    {
                        employees.Add(new EmployeeRecord
                        {
                            InsertDate = insertDate,
                            FirstName = user.FirstName,
                            LastName = user.LastName,
                            DateOfBirth = user.Birthday == null ? (DateTime?)null : user.Birthday.ToDateTime(),
                            TerminationDate = user.Deleted ? user.DeletedDate.Date : (DateTime?)null,
                            DepartmentCode = dep.DepartmentId,
                            DepartmentName = dep.NameLocal,
                            BraratroId = user.IdString,
                            PayrollId = user.Phone,
                            JobRole = user.MainRole.NameLocal,
                            MaximumWeeklyHours = 45
                        });
                    }
                }

                ExportToOracle(employees, settings.WbConnectionString, MappingTypes.EmployeeTypes);

                // The revision advances only when at least one record was built. If every user is
                // filtered out, the same users are read again next run. An exception while saving
                // leaves the revision unchanged.
                if (employees.Any() && EntityManager.INSTANCE.EntitiesUpdateRevision > LastUserRevision)
                {
                    LastUserRevision = EntityManager.INSTANCE.EntitiesUpdateRevision;
                }

                logWrapper.Log.Info($"Finishing export employees - {employees.Count}, revision - {LastUserRevision}.");
            }
            catch (Exception ex)
            {
                AddError(ex);
            }
        }

        private bool ExportByInventory(
            DataLoader loader,
            DateTime from,
            DateTime to,
            int amendmentValue)
        {
            try
            {
                // Inventory is exported only when some type group has entries. Otherwise the
                // method reports success without writing.
                if (settings.TypeGroupsMap.Any(t => t.Value.Any()))
                {
                    var productBalancies = new List<DepartmentGroupBalance>();
                    // Balances are taken at the end of the range (`to`) for stores in JDE
                    // departments.
                    productBalancies.AddRange(loader.GetProductBalancies(to, GetStores(IsJdeExported).ToList()));

                    var lastRecords = new List<JdeRecord>();
                    logWrapper.Log.InfoFormat("Exporting JDE hand stock from - {0} to - {1} with amendment value - {2}", from, to, amendmentValue);

                    // Если -1, то скорее всего mondaystarttime равен 05-04, что возможно только при глобальной ошибке, 
                    // т. к. запуск задания повторяется после завершения задачи с предыдущим значением amendment-value (#4266)
                    if (amendmentValue > 0)
                    {
                        // Loads records already written for the same day key as `to`, stock
                        // journal and creator prefix. The convertor receives them together with
                        // amendmentValue.
                        var query = (System.Linq.Expressions.Expression<Func<JdeRecord, bool>>)
                                    (record => record.VNEDBT == JdeRecordCreator.CreateVneDbt(to)
                                               && record.VNDCT == AccountType.StockAccount.Journal
                                               && record.VNEDTN.StartsWith(JdeRecordCreator.VneDtnPrefix));
                        using (var session = new NHibernateSession(settings.JdeConnectionString, MappingTypes.JdeTypes))
                        {
                            lastRecords = session.GetRecords(query).ToList();
                        }
                    }

                    var records = invConvertor.Convert(to, productBalancies, settings.TypeGroupsMap, lastRecords, amendmentValue);
                    logWrapper.Log.InfoFormat("last records count - {0}, new records count - {1}", lastRecords.Count, records.Count);
                    ExportToOracle(records, settings.JdeConnectionString, MappingTypes.JdeTypes);
                }
                return true;
            }
            catch (Exception ex)
            {
                AddError(ex);
            }
            // Reached only after a recorded exception. False tells the caller to stop the JDE day
            // loop.
            return false;
        }

        private void ExportWbBySales(
            DataLoader loader,
            DateTime from,
            DateTime to,
            bool ignoreNotClosedSessions,
            bool manual)
        {
            try
            {
                // Returns quietly when there are no sessions in the range. When some sessions are
                // open, IsSessionsClosed throws, and the exception is recorded below.
                if (!IsSessionsClosed(from, to, ignoreNotClosedSessions))
                {
                    return;
                }

                var stores = GetStores(IsWbExported).Select(s => s.Id).ToList();
                var orders = GetOrders(loader, stores, from, to);

                // отменяем, если за время загрузки до начала выгрузки сменилось состояние
                if (workerState.CancellationPending)
                {
                    return;
                }

                logWrapper.Log.Info($"Starting weekly banking from {from} to {to}, by departments - {settings.WbDepartments.JoinWithComma()}");
                wbConvertor.Convert(orders);
                logWrapper.Log.InfoFormat("tender records - {0}, tender cash records {1}, tender diff records - {2}", wbConvertor.TenderRecords.Count, wbConvertor.TenderCashRecords.Count, wbConvertor.TenderDiffRecords.Count);
                using (var session = new NHibernateSession(settings.WbConnectionString, MappingTypes.WbTypes))
                {
                    // The three record sets are saved in one transaction. The stored procedure is
                    // called after that block and runs on the staging data just written.
                    session.SaveOrUpdateTransacted(() =>
                    {
                        session.SaveOrUpdate(wbConvertor.TenderRecords, workerState);
                        session.SaveOrUpdate(wbConvertor.TenderCashRecords, workerState);
                        session.SaveOrUpdate(wbConvertor.TenderDiffRecords, workerState);
                    }, workerState);
                    logWrapper.Log.Info(string.Format("Call stored procedure \"{0}\"", "weekly_banking_interface_pkg.sp_weekly_bank_stg_import"));
                    session.CallStoredProcedure("weekly_banking_interface_pkg.sp_weekly_bank_stg_import");
                }

                if (!manual)
                {
                    // WbDate moves forward only in automatic runs, and only after the stored
                    // procedure call returned without throwing.
                    WbDate = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                AddError(ex);
            }
        }

        private bool ExportSalesJde(
            DataLoader loader,
            DateTime from,
            DateTime to,
            int amendmentValue)
        {
            try
            {
                var stores = GetStores(IsJdeExported).Select(s => s.Id).ToList();
                var orders = GetOrders(loader, stores, from, to);

                // отменяем, если за время загрузки до начала выгрузки сменилось состояние
                if (workerState.CancellationPending)
                {
                    return false;
                }

                logWrapper.Log.InfoFormat("Exporting JDE sales from - {0} to - {1} with amendment value - {2} by departments - {3}", from, to, amendmentValue, settings.JdeDepartments.JoinWithComma());

                var lastRecords = new List<JdeRecord>();
                // Если -1, то скорее всего mondaystarttime равен 05-04, что возможно только при глобальной ошибке, 
                // т. к. запуск задания повторяется после завершения задачи с предыдущим значением amendment-value (#4266)
                if (amendmentValue > 0)
                {
                    // One VNEDBT key per calendar day from `from` to `to`, both included. For
                    // example, a `from` at 00:00 and a `to` three days later at 23:59:59 give Days
                    // = 3, so four keys.
                    var rangeDays = Enumerable.Range(0, 1 + to.Subtract(from).Days).Select(offset => JdeRecordCreator.CreateVneDbt(from.AddDays(offset))).ToList();
                    var query =
                        (System.Linq.Expressions.Expression<Func<JdeRecord, bool>>)
                        (r => rangeDays.Contains(r.VNEDBT)
                              && r.VNDCT == AccountType.SalesAccount.Journal
                              && r.VNEDTN.StartsWith(JdeRecordCreator.VneDtnPrefix));
                    lastRecords = GetLastJdeRecords(query);
                }

                // The count is taken before the list is handed to Convert, so the log shows how
                // many records were loaded from the database.
                var dbRecordsCount = lastRecords.Count;
                var records = salesConvertor.Convert(orders, lastRecords, amendmentValue);
                logWrapper.Log.InfoFormat("last records count - {0}, new records count - {1}", dbRecordsCount, records.Count);
                ExportToOracle(records, settings.JdeConnectionString, MappingTypes.JdeTypes);
                return true;
            }
            catch (Exception ex)
            {
                AddError(ex);
            }

            return false;
        }

        /// <summary>
        /// ToList runs the query while the session is still open, before it is disposed.
        /// </summary>
        private List<JdeRecord> GetLastJdeRecords(System.Linq.Expressions.Expression<Func<JdeRecord, bool>> query)
        {
            using (var session = new NHibernateSession(settings.JdeConnectionString, MappingTypes.JdeTypes))
            {
                return session.GetRecords(query).ToList();
            }
        }

        private List<ExternalOrderDocumentPreviewItem> GetOrders(DataLoader loader, List<Guid> storesIds, DateTime from, DateTime to)
        {
            // Only session orders are requested. If the loader returns no entry for that type, an
            // empty list is returned and the convertors get no orders.
            var types = new List<int> { ExternalDocumentType.SESSION_ORDERS.Id };
            if (loader.GetSales(from, to, storesIds, types).TryGetValue(ExternalDocumentType.SESSION_ORDERS, out var orders))
            {
                return orders.Records.Cast<ExternalOrderDocumentPreviewItem>().ToList();
            }

            return Enumerable.Empty<ExternalOrderDocumentPreviewItem>().ToList();
        }

        private bool IsSessionsClosed(DateTime from, DateTime to, bool ignoreNotClosedSessions)
        {
            var sessions = ServiceClientFactory.SessionsService.GetSessionsByOperDay(from, to).CallSync();
            // Returns true when sessions exist and all are closed, or when the caller chose to
            // ignore open sessions. With no sessions and no ignore flag, the result is false and
            // weekly banking is skipped without an error.
            if (((sessions.Any() && sessions.All(cs => cs.CloseDate != null)) || ignoreNotClosedSessions))
            {
                return true;
            }

            if (sessions.Any())
            {
                // The message lists each open session as OpenDate/Number/SessionId, separated by
                // commas.
                throw new BrarovoException(
                    $"There are not closed sessions: {sessions.Where(session => session.CloseDate == null).Select(session => $"{session.OpenDate}/{session.Number}/{session.SessionId}").JoinWithComma()}.");
            }

            return false;
        }

        private void ExportToOracle<T>(List<T> records, string connectionString, List<Type> types)
        {
            // An empty connection string or an empty record list turns the call into a no-op.
            // Callers still treat this as success.
            if (string.IsNullOrEmpty(connectionString) || records.IsEmpty())
            {
                return;
            }

            if (workerState.CancellationPending)
            {
                return;
            }

            logWrapper.Log.InfoFormat("Saving, records count = {0}, type = {1}", records.Count, typeof(T).Name);
            // Each call opens its own session. The save is not wrapped in a transaction here,
            // unlike the weekly banking save.
            using (var session = new NHibernateSession(connectionString, types))
            {
                session.SaveOrUpdate(records, workerState);
            }
            logWrapper.Log.Info("Records successfully saved.");
        }

        private IEnumerable<Store> GetStores(Func<DepartmentEntity, bool> departmentFilter)
        {
            // Only stores that are not deleted and whose department passes the filter are
            // returned. The sequence is lazy and is evaluated at each call site.
            return EntityManager.INSTANCE.GetAllNotDeleted<Store>().Where(s => departmentFilter(s.DepartmentEntity));
        }

        private bool IsUserExported(DepartmentEntity dep)
        {
            return IsExported(dep, settings.UserDepartments);
        }

        private bool IsJdeExported(DepartmentEntity dep)
        {
            return IsExported(dep, settings.JdeDepartments);
        }

        private bool IsWbExported(DepartmentEntity dep)
        {
            return IsExported(dep, settings.WbDepartments);
        }

        private bool IsExported(DepartmentEntity dep, IEnumerable<string> departments)
        {
            // Departments match by exact DepartmentId string. A null department is never exported,
            // which covers users or stores without one.
            return dep != null && departments.Any(code => dep.DepartmentId == code);
        }
    }
}
