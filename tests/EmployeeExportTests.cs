/*
 * Checks the employee export. Each test clears the back office and the databases, makes department
 * 101 and a plug-in limited to it with LastUserRevision 3, and adds users. It then runs the
 * Optimize export manually and reads what was written to braratro_employee_import_stg1.
 */
using System;
using System.Linq;
using Brarovo.Data;
using Xunit;

namespace Brarovo.Integration.JDE.Tests
{
    public class EmployeeExportTests
    {
        private readonly JdeIntegrationPlugin plugin;
        private readonly DepartmentEntity listed;
        private readonly Role cook = new Role { NameLocal = "Cook" };

        public EmployeeExportTests()
        {
            Host.Reset();
            listed = Host.Department("101");
            // LastUserRevision 3 is why AddUser defaults to revision 5 and why Dan, at revision 3,
            // is left out.
            plugin = Host.CreatePlugin("UserDepartments='101' LastUserRevision='3'");
        }

        private User AddUser(string firstName, string lastName, DepartmentEntity department, int revision = 5)
        {
            var user = new User
            {
                Employee = true, FirstName = firstName, LastName = lastName, MainRole = cook, Revision = revision,
                PreferredDepartment = department, Phone = "P-" + firstName, Birthday = new DateTime(1990, 5, 1)
            };
            EntityManager.INSTANCE.Add(user);
            return user;
        }

        /// <summary>
        /// Sorted by first name so the rows compare in a fixed order.
        /// </summary>
        private object[][] Exported()
        {
            return Host.Rows("wb", "SELECT braratro_guid, firstname, lastname, job_role, store_id, department, payroll_id, " +
                                   "date_of_birth, termination_date, maximumweeklyhours FROM braratro_employee_import_stg1 ORDER BY firstname")
                .ToArray();
        }

        [Fact]
        public void ExportsEmployeesOfListedDepartmentsAndUpdatesThemOnRerun()
        {
            var ann = AddUser("Ann", "Smith", listed);
            Assert.Empty(Host.RunManual(plugin, DateTime.Today, DateTime.Today, IntegrationTypes.Optimize));

            var row = Assert.Single(Exported());
            // The phone comes out as payroll_id and the maximum weekly hours as 45; the missing
            // termination date reads as DBNull.
            Assert.Equal(new object[] { ann.IdString, "Ann", "Smith", "Cook", "101", "Department 101", "P-Ann",
                new DateTime(1990, 5, 1), DBNull.Value, 45 }, row);

            // A second run after the change still gives one row, now holding the new last name.
            ann.LastName = "Jones";
            Host.RunManual(plugin, DateTime.Today, DateTime.Today, IntegrationTypes.Optimize);
            Assert.Equal("Jones", Assert.Single(Exported())[2]);
        }

        [Fact]
        public void LeavesOutUsersThatMustNotBeExported()
        {
            // Left out in turn: Bob's department is not listed, Cid has no last name, Dan's
            // revision is not above 3, Eve has no department and Fay is not an employee.
            AddUser("Ann", "Smith", listed);
            AddUser("Bob", "Other", Host.Department("102"));
            AddUser("Cid", null, listed);
            AddUser("Dan", "Old", listed, revision: 3);
            AddUser("Eve", "Nodep", null);
            EntityManager.INSTANCE.Add(new User { FirstName = "Fay", LastName = "Guest", MainRole = cook, Revision = 9, PreferredDepartment = listed });

            Host.RunManual(plugin, DateTime.Today, DateTime.Today, IntegrationTypes.Optimize);

            Assert.Equal(new[] { "Ann" }, Exported().Select(r => (string)r[1]));
        }
    }
}
