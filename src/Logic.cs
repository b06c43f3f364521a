/*
 * Holds the signed-in user's state and the data access behind it. Constructing TimeTrackLogic
 * builds a Logic, which loads the user's home URL, admin flag and function codes from PostgreSQL.
 * Its Parameters.AllAuxTab holds the department, employee and cost-center tables that pages fill
 * and then filter. Every query runs through DbMethods.Query, which binds positional arguments to
 * parameters named @p0, @p1 and so on.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using Npgsql;
using time.track.logic.Dtos;

namespace time.track.logic {
    public class TimeTrackLogic {
        public Logic Logic;
        public string PortalUrl => ConfigurationManager.AppSettings["PortalUrl"];

        public TimeTrackLogic(int idUsers) => Logic = new Logic(idUsers);
    }

    public class Logic {
        public EmployeeDetails EmployeeDetails = new EmployeeDetails();
        public Core Core = new Core();
        public Parameters Parameters = new Parameters();
        public DbMethods DbMethods = new DbMethods();

        public Logic(int idUsers) {
            // Throws if the id matches no user or the user's role row is absent, because the inner
            // join then returns no rows. The casts below also throw when a column is null.
            var user = DbMethods.getUser(idUsers).Rows[0];
            EmployeeDetails.HomeUrl = (string)user["home_url"];
            EmployeeDetails.User.IdUsers = idUsers;
            EmployeeDetails.Role.IsAdmin = (bool)user["is_admin"];
            EmployeeDetails.Role.Functions = (string[])user["functions"];
        }

        /// <summary>
        /// Exact, case-sensitive match against the function codes loaded by the constructor.
        /// </summary>
        public bool FunctionExists(string oid) => EmployeeDetails.Role.Functions.Contains(oid);
    }

    public class EmployeeDetails {
        public string HomeUrl;
        public User User = new User();
        public Role Role = new Role();
        /// <summary>
        /// Only ListTreeEmployeesSelected starts as an empty list; the other tree lists stay null
        /// until assigned.
        /// </summary>
        public List<TreeDto> ListTreeEmployeesSelected = new List<TreeDto>(), ListTreeDepartments, ListTreeDepartmentsEmployees, ListTreeCostCenter, ListTreeCostCenterTasks;
    }

    public class User {
        public int IdUsers;
    }

    public class Role {
        public bool IsAdmin;
        public string[] Functions;
    }

    public class Core {
        /// <summary>
        /// Values are inserted by position, so their order must match the system_audit column
        /// order. userId must parse as an integer, or int.Parse throws before the insert runs.
        /// </summary>
        public void addSystemAudit(string auditType, string descPt, string descEn, string descFr, string descEs, string userId, string source) =>
            DbMethods.Query("insert into system_audit values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                auditType, descPt, descEn, descFr, descEs, int.Parse(userId), source);
    }

    public class Parameters {
        public AllAuxTab AllAuxTab = new AllAuxTab();
    }

    public class AllAuxTab {
        public DataTable Employees, Departments, CostCenter;
        public List<DataRow> ListDepartments = new List<DataRow>();

        /// <summary>
        /// Needs Departments loaded by getAllDepartments, whose assigned column marks departments
        /// linked to the user. Admins keep every row; other users keep only assigned ones.
        /// </summary>
        public void LoadListDepartments(bool isAdmin) => ListDepartments = Departments.Rows.Cast<DataRow>().Where(row => isAdmin || (bool)row["assigned"]).ToList();
    }

    public class DbMethods {
        public static DataTable Query(string sql, params object[] args) {
            var adapter = new NpgsqlDataAdapter(sql, ConfigurationManager.ConnectionStrings["TimeTrack"].ConnectionString);
            // The i-th argument becomes parameter p{i}, matching @p0, @p1 and so on in the SQL.
            for (var i = 0; i < args.Length; i++) adapter.SelectCommand.Parameters.AddWithValue("p" + i, args[i]);
            var table = new DataTable();
            // Fill opens and closes the connection itself, so each call uses its own short-lived
            // connection.
            adapter.Fill(table);
            return table;
        }

        /// <summary>
        /// The array subquery packs all of the role's function oids into one text array, which is
        /// empty when the role has none.
        /// </summary>
        public DataTable getUser(int idUsers) => Query("select home_url, is_admin, array(select oid from role_functions where role_id = r.id) functions from users u join roles r on r.id = role_id where u.id = @p0", idUsers);

        public DataTable getAllEmployeesDetails(string idUsers, bool includeInactive, bool allDepartments) =>
            Query("select e.*, d.name department from employees e join departments d on d.id = department_id where (@p1 or active) and (@p2 or department_id in (select department_id from user_departments where user_id = @p0)) order by number",
                int.Parse(idUsers), includeInactive, allDepartments);

        public DataTable getAllDepartments(string idUsers) =>
            Query("select *, exists (select 1 from user_departments where department_id = d.id and user_id = @p0) assigned from departments d order by id", int.Parse(idUsers));

        /// <summary>
        /// Returns one row per task, with null task columns for a center without tasks, ordered so
        /// that each center's tasks follow it; GetCostCenterTask relies on this shape.
        /// </summary>
        public DataTable GetAllCentrosCusto(string idUsers) =>
            Query("select c.*, t.id task_id, t.name task from cost_centers c left join tasks t on cost_center_id = c.id order by c.id, t.id");
    }
}

namespace time.track.logic.Dtos {
    public class TreeDto {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public utils.Enums.TreeChildType Type { get; set; }
    }
}

namespace time.track.utils {
    public static class Enums {
        /// <summary>
        /// The names of these values prefix tree node ids, so renaming one changes ids such as
        /// Department1.
        /// </summary>
        public enum TreeChildType { None, Department, Employee, CostCenter, Task }
    }

    public static class Shared {
        public static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(Shared));
    }
}
