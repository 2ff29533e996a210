/*
 * Defines integration type identifiers with explicit values 1 to 3.
 */
namespace Brarovo.Integration.JDE
{
    public enum IntegrationTypes
    {
        JDE = 1,

        WeeklyBanking = 2,

        Optimize = 3
    }
}
