/*
 * Wraps one NHibernate session factory and one lazily opened session over an Oracle connection,
 * for reads, stored-procedure calls and batched writes. Writes go through SaveOrUpdateTransacted,
 * which counts nesting: only the outermost call begins, commits or rolls back the transaction, and
 * inner calls join it. A stop request seen through IWorkerState ends the save loop and rolls
 * everything back.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Context;
using Brarovo.UI.Common.BackgroundTask;
using NHibernate.Driver;
using NHibernate.Linq;
using NHibernate.Dialect;
using NHibernate.Tool.hbm2ddl;
using Brarovo.Framework.Common;

namespace Brarovo.Integration.JDE
{
    //Сессия NHibernate для быстрой выгрузки
    public class NHibernateSession : IDisposable
    {
        private ISession session;
        private ITransaction transaction;
        private readonly ISessionFactory sessionFactory;

        readonly static LogWrapper logWrapper = new LogWrapper(typeof(NHibernateSession));

        /// <summary>
        /// Nesting depth of SaveOrUpdateTransacted: 0 outside any call and 1 inside the outermost.
        /// </summary>
        private int transactionsCount;

        public NHibernateSession(string connectionString, List<Type> mappingTypes)
        {
            // Inserts are sent in batches of up to 50 statements, and ShowSql logs the SQL.
            var db = OracleDataClientConfiguration.Oracle10
                .ConnectionString(connectionString)
                .AdoNetBatchSize(50)
                .Driver<OracleManagedDataClientDriver>()
                .Dialect<Oracle10gDialect>()
                .ShowSql();

            // Every type passed in is added as a fluent mapping class, such as JdeRecordMap.
            sessionFactory = Fluently.Configure()
                .Database(db)
                .Mappings(m =>
                {
                    foreach (var entity in mappingTypes)
                        m.FluentMappings.Add(entity);
                })
                .CurrentSessionContext<ThreadStaticSessionContext>()
                .BuildConfiguration()
                .BuildSessionFactory();
        }

        private ISession Session
        {
            get
            {
                // Opened on first use. FlushMode.Commit holds pending changes until the
                // transaction commits.
                if (session == null)
                {
                    session = sessionFactory.OpenSession();
                    session.FlushMode = FlushMode.Commit;
                }

                return session;
            }
        }


        public void CallStoredProcedure(string storedProcedureName)
        {
            // Accepts only dotted identifiers built from letters, digits, _, $ and #, with each
            // part starting with a letter or underscore, because the name goes straight into the
            // SQL text. "PKG.PROC" passes; a name with spaces or parentheses fails.
            if (storedProcedureName == null ||
                !Regex.IsMatch(storedProcedureName, @"^[A-Za-z_][A-Za-z0-9_$#]*(\.[A-Za-z_][A-Za-z0-9_$#]*)*$"))
            {
                throw new ArgumentException("Invalid stored procedure name", nameof(storedProcedureName));
            }

            Session.CreateSQLQuery($"call {storedProcedureName}()").ExecuteUpdate();
        }

        public IEnumerable<T> GetRecords<T>(Expression<Func<T, bool>> query)
        {
            try
            {
                // ToArray runs the query inside the try, so database errors are logged here before
                // they are rethrown.
                return Session.Query<T>().Where(query).ToArray();
            }
            catch (Exception ex)
            {
                logWrapper.Log.Error("Failed to get records", ex);
                throw;
            }
        }

        public void SaveOrUpdate<T>(IEnumerable<T> records, IWorkerState workerState)
        {
            Action saveOrUpdateAction = () =>
            {
                foreach (var record in records)
                {
                    // Uses the field, which is already open because SaveOrUpdateTransacted began
                    // the transaction through Session before running this action.
                    session.SaveOrUpdate(record);
                    // Checked after each save, so the first record is saved before a stop takes
                    // effect.
                    if (workerState.CancellationPending)
                    {
                        return;
                    }
                }
            };

            SaveOrUpdateTransacted(saveOrUpdateAction, workerState);
        }

        public void SaveOrUpdateTransacted(Action action, IWorkerState workerState)
        {
            try
            {
                // Incremented before the work and decremented in finally, so the depth stays
                // correct even when the action throws.
                transactionsCount++;
                try
                {
                    if (transactionsCount == 1)
                    {
                        transaction = Session.BeginTransaction();
                    }

                    action();
                    if (transactionsCount == 1)
                    {
                        // A stop seen when the outermost action ends discards the work of nested
                        // calls too.
                        if (!workerState.CancellationPending)
                        {
                            transaction.Commit();
                        }
                        else
                        {
                            transaction.Rollback();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the outermost level rolls back. An inner failure is rethrown and rolls
                    // back when it reaches the outermost call's catch.
                    if (transactionsCount == 1 && transaction?.IsActive == true)
                    {
                        transaction.Rollback();
                    }
                    logWrapper.Log.Error("Failed to save record", ex);
                    throw;

                }
            }
            finally
            {
                transactionsCount--;
            }
        }

        public void Dispose()
        {

            if (session != null)
            {
                session.Dispose();
                session = null;
            }

            sessionFactory.Dispose();
        }

        /// <summary>
        /// Validates the schema against the configuration. On a mismatch it applies SchemaUpdate to
        /// the database without printing the script, and a failing update is only logged.
        /// </summary>
        private void BuildSchema(Configuration config)
        {
            var validator = new SchemaValidator(config);
            try
            {
                validator.Validate();
            }
            catch (HibernateException)
            {
                try
                {
                    var update = new SchemaUpdate(config);
                    update.Execute(false, true);
                }
                catch (HibernateException ex)
                {
                    logWrapper.Log.Error("invalid schema", ex);
                }
            }
        }
    }
}
