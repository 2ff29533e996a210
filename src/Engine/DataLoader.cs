/*
 * Loads sales documents and product balances for the JDE integration. GetSales turns the requested
 * store and document-type ids into entities. PrepareSales then runs a Csv1CLoader over the period
 * and sends each resulting document group through the converter registered for its type.
 * GetProductBalancies calls the store service synchronously and sums balances first per department
 * and then per top-level product group. The worker state given to the constructor is only passed
 * on to the loader's GetDocuments call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Common;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.Framework.Data;
using Brarovo.UI.Common.BackgroundTask;
using BrarovoExport.Core;

namespace Brarovo.Integration.JDE.Engine
{
    public class DataLoader
    {
        public DataLoader(IWorkerState state)
        {
            workerState = state;
        }

        public Dictionary<ExternalDocumentType, Csv1CData> GetSales(DateTime from, DateTime to, List<Guid> storeIds, List<int> docTypeIds)
        {
            // If either list is empty, an empty map is returned at once, without querying stores
            // or running the loader.
            if (!storeIds.Any() || !docTypeIds.Any())
                return new Dictionary<ExternalDocumentType, Csv1CData>();

            // Ids that match no known document header are dropped without notice, and only entries
            // present in DocTypeToHeader can be selected.
            var docTypes = Csv1CDictionary.DocTypeToHeader.Keys.Where(d => docTypeIds.Contains(d.Id)).ToList();
            var stores = EntityManager.INSTANCE.GetAll<Store>().Where(s => storeIds.Contains(s.Id)).ToList();

            return PrepareSales(from, to, stores, docTypes);
        }

        public List<DepartmentGroupBalance> GetProductBalancies(DateTime date, ICollection<Store> stores)
        {
            var returnValue = new List<DepartmentGroupBalance>();

            var balanceService = ServiceClientFactory.StoreService.GetStoresProductsBalanceForStoresProducts(
                date, stores, null);

            // Balances of every store in a department are flattened and summed per product key.
            // For example, 5 in one store and 3 in another become 8 for that department.
            var productBalanciesByStoresByDepartments =

                balanceService.CallSync()
                    .Balances.GroupBy(b => b.Key.DepartmentEntity.DepartmentId)
                    .ToDictionary(gr => gr.Key,
                        gr => gr.SelectMany(v => v.Value.Sums)
                            .GroupBy(w => w.Key)
                            .ToDictionary(gr1 => gr1.Key, gr1 => gr1.Sum(r => r.Value)));

            foreach (var productBalancesForCurrentDepartment in productBalanciesByStoresByDepartments)
            {
                // Products are collapsed into the name of their level-0 group, so each department
                // ends up with one total per top-level group.
                var groupBalances = productBalancesForCurrentDepartment.Value
                    .GroupBy(v => v.Key.GetGroupNameByLevel(0))
                    .ToDictionary(gr => gr.Key, gr => gr.Sum(r => r.Value));

                returnValue.Add(new DepartmentGroupBalance(productBalancesForCurrentDepartment.Key, groupBalances));
            }

            return returnValue;
        }

        #region PRIVATE METHODS

        private Dictionary<ExternalDocumentType, Csv1CData> PrepareSales(DateTime from, DateTime to, List<Store> stores,
            List<ExternalDocumentType> docTypes)
        {
            // The end of the period is moved to the last second of the day of `to`, so any time on
            // that day includes the whole day. The start, `from`, is used as given.
            var toDate = to.TruncateTime();
            toDate = toDate.AddDays(1);
            var toWithEndOfDay = toDate.AddSeconds(-1);
            var period = new DateInterval(from, toWithEndOfDay);

            var exporter = new Csv1CLoader(false, period, docTypes, stores);
            // If any selected store has no code, the whole load stops with an exception that names
            // those stores.
            if (exporter.StoresWithEmptyCodes.Any())
                throw new RankException(string.Format("Enter code for the \"{0}\" stores.",
                    exporter.StoresWithEmptyCodes.AsString()));

            var allDocuments = exporter.GetDocuments(true, workerState);

            var docsData = new Dictionary<ExternalDocumentType, Csv1CData>();
            // Each group key must have an entry in DocTypeToConverter or the indexer throws. The
            // group's documents are pushed into the converter, and its Csv1CData is read right
            // after Update.
            foreach (var docGroup in allDocuments.Convert(d => d.Export))
            {
                var converter = Csv1CDictionary.DocTypeToConverter[docGroup.Key];
                converter.Update(docGroup.Value);
                docsData.Add(docGroup.Key, converter.Csv1CData);
            }

            return docsData;
        }

        private readonly IWorkerState workerState;

        #endregion
    }
}
