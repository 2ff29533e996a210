/*
 * Enumerates thirteen inventory category names, the last being AllGroups; their values are
 * implicit, starting at zero.
 */
namespace Brarovo.Integration.JDE.Dtos
{
    public enum InvenoryType
    {
        PizzaTopping,
        Cheese,
        Salas,
        Pizza,
        SoftDrinks,
        Alcohol,
        CoffeeAndDesserts,
        SaladAndSideItem,
        VarOverhead,
        Paper,
        OtherInv,
        OpsSupplies,
        AllGroups
    }
}
