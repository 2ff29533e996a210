// Stand-in for the host's 1C export core (BrarovoExport.Core, Brarovo.Export): loads the sales
// documents of the in-memory back office by period and store and converts them to preview
// records. Not the host's code: written from the plug-in's calls only.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Data;
using Brarovo.Export;
using Brarovo.UI.Common.BackgroundTask;

namespace Brarovo.Export
{
    public enum ExternalOrderItemType
    {
        SALE_ITEM,
        PAYMENT_ITEM
    }

    /// <summary>One sale or payment line of a closed order.</summary>
    public class ExternalOrderDocumentPreviewItem
    {
        public Guid StoreId { get; set; }

        public string DepartmentId { get; set; }

        public DateTime DocDate { get; set; }

        public int OrderNumber { get; set; }

        public ExternalOrderItemType Type { get; set; }

        public decimal? DishSumAfterDiscount { get; set; }

        public decimal? DishDiscount { get; set; }

        public decimal? NdsSum { get; set; }

        public string PaymentTypeName { get; set; }

        public decimal? PaymentSum { get; set; }
    }
}

namespace BrarovoExport.Core
{
    public class ExternalDocumentType
    {
        public static readonly ExternalDocumentType SESSION_ORDERS = new ExternalDocumentType(1);

        private ExternalDocumentType(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }
    }

    /// <summary>The lines of one document type loaded for one store.</summary>
    public class ExternalDocument
    {
        public ExternalDocumentType Export { get; set; }

        public List<ExternalOrderDocumentPreviewItem> Items { get; set; }
    }

    public class Csv1CData
    {
        public List<object> Records { get; set; } = new List<object>();
    }

    public class Csv1CConverter
    {
        public Csv1CData Csv1CData { get; private set; } = new Csv1CData();

        public void Update(List<ExternalDocument> documents)
        {
            Csv1CData = new Csv1CData { Records = documents.SelectMany(d => d.Items).Cast<object>().ToList() };
        }
    }

    public static class Csv1CDictionary
    {
        public static readonly Dictionary<ExternalDocumentType, string> DocTypeToHeader =
            new Dictionary<ExternalDocumentType, string> { { ExternalDocumentType.SESSION_ORDERS, "Orders" } };

        public static readonly Dictionary<ExternalDocumentType, Csv1CConverter> DocTypeToConverter =
            new Dictionary<ExternalDocumentType, Csv1CConverter> { { ExternalDocumentType.SESSION_ORDERS, new Csv1CConverter() } };
    }

    public class Csv1CLoader
    {
        private readonly DateInterval period;
        private readonly List<ExternalDocumentType> docTypes;
        private readonly List<Store> stores;

        /// <param name="separateFiles">Kept for the host's signature; the stand-in writes no files.</param>
        public Csv1CLoader(bool separateFiles, DateInterval period, List<ExternalDocumentType> docTypes, List<Store> stores)
        {
            this.period = period;
            this.docTypes = docTypes;
            this.stores = stores;
        }

        public List<Store> StoresWithEmptyCodes
        {
            get { return stores.Where(s => string.IsNullOrEmpty(s.Code)).ToList(); }
        }

        /// <summary>Order lines of the period, one document per store and document type.</summary>
        public List<ExternalDocument> GetDocuments(bool onlyClosed, IWorkerState workerState)
        {
            var items = EntityManager.INSTANCE.GetAll<ExternalOrderDocumentPreviewItem>()
                .Where(i => period.Contains(i.DocDate)).ToList();
            var result = new List<ExternalDocument>();
            foreach (var store in stores)
            {
                if (workerState.CancellationPending)
                    break;
                var storeItems = items.Where(i => i.StoreId == store.Id).ToList();
                if (storeItems.Any() && docTypes.Contains(ExternalDocumentType.SESSION_ORDERS))
                    result.Add(new ExternalDocument { Export = ExternalDocumentType.SESSION_ORDERS, Items = storeItems });
            }
            return result;
        }
    }
}
