// Stand-in for the host back office's data layer (Brarovo.Data, Brarovo.Framework.Data): an
// in-memory entity store that tests fill in code and the example fills from JSON, and the
// sessions and store services, which compute their answers from that store. Not the host's code:
// written from the plug-in's calls only.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Data;

namespace Brarovo.Data
{
    public class Entity
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public bool Deleted { get; set; }

        public int Revision { get; set; }
    }

    /// <summary>Holds every entity and record of the back office in one in-memory list.</summary>
    public class EntityManager
    {
        public static readonly EntityManager INSTANCE = new EntityManager();

        private readonly List<object> items = new List<object>();

        public int EntitiesUpdateRevision
        {
            get { lock (items) return items.OfType<Entity>().Select(e => e.Revision).DefaultIfEmpty().Max(); }
        }

        public void Add(params object[] newItems)
        {
            lock (items) items.AddRange(newItems);
        }

        public void Clear()
        {
            lock (items) items.Clear();
        }

        public List<T> GetAll<T>()
        {
            lock (items) return items.OfType<T>().ToList();
        }

        public List<T> GetAllNotDeleted<T>() where T : Entity
        {
            return GetAll<T>().Where(e => !e.Deleted).ToList();
        }
    }

    public static class ServerSession
    {
        public static bool IsConnected { get; set; } = true;
    }

    public class ServerNode
    {
        public bool Chain { get; set; }
    }

    public class ServerInstance : Entity
    {
        public ServerNode CurrentNode { get; set; }
    }

    public class DepartmentEntity : Entity
    {
        public string DepartmentId { get; set; }

        public string NameLocal { get; set; }
    }

    public class Store : Entity
    {
        public string Name { get; set; }

        public string Code { get; set; }

        public DepartmentEntity DepartmentEntity { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Role : Entity
    {
        public string NameLocal { get; set; }
    }

    public class User : Entity
    {
        public bool Employee { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public Role MainRole { get; set; }

        public DateTime? Birthday { get; set; }

        public DateTime DeletedDate { get; set; }

        public string Phone { get; set; }

        public DepartmentEntity PreferredDepartment { get; set; }

        public string IdString => Id.ToString();

        public DepartmentEntity GetPreferredDepartment()
        {
            return PreferredDepartment;
        }
    }

    /// <summary>A cash register shift; open while CloseDate is null.</summary>
    public class CashSession
    {
        public Guid SessionId { get; set; } = Guid.NewGuid();

        public int Number { get; set; }

        public DateTime OperDay { get; set; }

        public DateTime OpenDate { get; set; }

        public DateTime? CloseDate { get; set; }
    }

    /// <summary>A product with its group path from the top level down.</summary>
    public class Product : Entity
    {
        public List<string> Groups { get; set; } = new List<string>();

        public string GetGroupNameByLevel(int level)
        {
            return Groups.ElementAtOrDefault(level);
        }
    }

    /// <summary>A stock movement of a product in a store on a date.</summary>
    public class StockBalance
    {
        public Store Store { get; set; }

        public Product Product { get; set; }

        public DateTime Date { get; set; }

        public decimal Amount { get; set; }
    }

    public enum DatePeriod
    {
        CurrentDay
    }

    public class DateInterval
    {
        public DateInterval(DateTime from, DateTime to)
        {
            From = from;
            To = to;
        }

        public DateTime From { get; private set; }

        public DateTime To { get; private set; }

        public bool Contains(DateTime date)
        {
            return date >= From && date <= To;
        }
    }
}

namespace Brarovo.Framework.Data
{
    /// <summary>A service call the host would send to its server; here it is computed in place.</summary>
    public class ServiceCall<T>
    {
        private readonly Func<T> call;

        public ServiceCall(Func<T> call)
        {
            this.call = call;
        }

        public T CallSync()
        {
            return call();
        }
    }

    public static class ServiceClientFactory
    {
        public static SessionsService SessionsService { get; } = new SessionsService();

        public static StoreService StoreService { get; } = new StoreService();
    }

    public class SessionsService
    {
        /// <summary>Cash sessions whose operating day falls between the dates of from and to.</summary>
        public ServiceCall<List<CashSession>> GetSessionsByOperDay(DateTime from, DateTime to)
        {
            return new ServiceCall<List<CashSession>>(() => EntityManager.INSTANCE.GetAll<CashSession>()
                .Where(s => s.OperDay.Date >= from.Date && s.OperDay.Date <= to.Date)
                .ToList());
        }
    }

    public class ProductsBalance
    {
        public Dictionary<Product, decimal> Sums { get; } = new Dictionary<Product, decimal>();
    }

    public class StoresProductsBalance
    {
        public Dictionary<Store, ProductsBalance> Balances { get; } = new Dictionary<Store, ProductsBalance>();
    }

    public class StoreService
    {
        /// <summary>
        /// Sums the stock movements up to the date per store and product; products limits the
        /// products when it is given.
        /// </summary>
        public ServiceCall<StoresProductsBalance> GetStoresProductsBalanceForStoresProducts(DateTime date,
            ICollection<Store> stores, ICollection<Product> products)
        {
            return new ServiceCall<StoresProductsBalance>(() =>
            {
                var result = new StoresProductsBalance();
                var movements = EntityManager.INSTANCE.GetAll<StockBalance>()
                    .Where(b => b.Date <= date && stores.Contains(b.Store) && (products == null || products.Contains(b.Product)));
                foreach (var byStore in movements.GroupBy(b => b.Store))
                {
                    var balance = new ProductsBalance();
                    foreach (var byProduct in byStore.GroupBy(b => b.Product))
                        balance.Sums[byProduct.Key] = byProduct.Sum(b => b.Amount);
                    result.Balances[byStore.Key] = balance;
                }
                return result;
            });
        }
    }
}
