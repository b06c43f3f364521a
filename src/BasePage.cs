/*
 * Shared page plumbing and helpers for the portal's pages. BasePage keeps the user's
 * TimeTrackLogic in session state, and its helpers redirect to sign-in, show an alert and then
 * navigate, and log page opens using the user id held there. Utils turns the department, employee
 * and cost-center tables held in Logic.Parameters.AllAuxTab into tree node lists. Each builder
 * makes parent and child nodes, and Tree pairs a list of only the parents with a flattened list in
 * which each parent is followed by its children.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using time.track.logic;
using time.track.logic.Dtos;
using time.track.logic.Resources.Localization;
using time.track.utils;

[assembly: log4net.Config.XmlConfigurator]

public class BasePage : System.Web.UI.Page {
    public TimeTrackLogic TimeTrackLogic {
        // Returns null when the session has no entry under this key or holds another type, so
        // callers must check before use.
        get => Session["TimeTrackLogic"] as TimeTrackLogic;
        set => Session["TimeTrackLogic"] = value;
    }

    /// <summary>
    /// Passing false for endResponse lets the rest of the current request run after the redirect is
    /// set. The return URL is URL-encoded, so /Default.aspx becomes %2fDefault.aspx.
    /// </summary>
    protected void RedirectToLoginN(string messageKey, string returnUrl) =>
        Response.Redirect($"~/Login.aspx?msg={messageKey}&ReturnUrl={Server.UrlEncode(returnUrl)}", false);

    /// <summary>
    /// Both strings are encoded as quoted JavaScript literals, so quotes in the text stay inside
    /// the string. For example, title Warning and message Access denied. yield alert("Warning:
    /// Access denied.").
    /// </summary>
    protected void ShowAlertBox(string message, string title, string url) =>
        Response.Write($"<script>alert({HttpUtility.JavaScriptStringEncode(title + ": " + message, true)});location.href={HttpUtility.JavaScriptStringEncode(url, true)};</script>");

    /// <summary>
    /// Needs TimeTrackLogic set in the session, because the user id is read through it.
    /// </summary>
    protected void SaveLog(string path) => time.track.utils.Shared.Log.Info($"User {TimeTrackLogic.Logic.EmployeeDetails.User.IdUsers} opened {path}");
}

public static class Shared {
    public static string Rm_GetString(string key, string culture) => Resx.ResourceManager.GetString(key, new CultureInfo(culture.ToLower()));
}

public static class SharedUtils {
    public static string DateTimeToStringOnlyDate(DateTime date) => date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
}

public static class Utils {
    public static (List<TreeDto>, List<TreeDto>) GetDepartmentsEmployeesTree(Logic logic) {
        var auxTab = logic.Parameters.AllAuxTab;
        return Tree(auxTab.ListDepartments.Select(row => Node(Enums.TreeChildType.Department, row["id"], null, row["name"])),
            Rows(auxTab.Employees).Select(row => Node(Enums.TreeChildType.Employee, row["id"], $"{Enums.TreeChildType.Department}{row["department_id"]}", row["name"], row["number"])));
    }

    public static (List<TreeDto>, List<TreeDto>) GetCostCenterTask(Logic logic) {
        var rows = Rows(logic.Parameters.AllAuxTab.CostCenter).ToList();
        // The left-joined table repeats a cost center once per task, so grouping by id gives one
        // node per center. Rows with a null task_id come from centers with no tasks and add no
        // child.
        return Tree(rows.GroupBy(row => row["id"]).Select(group => Node(Enums.TreeChildType.CostCenter, group.Key, null, group.First()["name"])),
            rows.Where(row => row["task_id"] != DBNull.Value).Select(row => Node(Enums.TreeChildType.Task, row["task_id"], $"{Enums.TreeChildType.CostCenter}{row["id"]}", row["task"])));
    }

    private static (List<TreeDto>, List<TreeDto>) Tree(IEnumerable<TreeDto> parents, IEnumerable<TreeDto> children) {
        var parentList = parents.ToList();
        var childList = children.ToList();
        // Children whose ParentId matches no parent are left out of the flat list. For example,
        // parents A and B with children a1, b1 and a2 give A, a1, a2, B, b1.
        return (parentList, parentList.SelectMany(parent => new[] { parent }.Concat(childList.Where(child => child.ParentId == parent.Id))).ToList());
    }

    private static TreeDto Node(Enums.TreeChildType type, object id, string parentId, object name, object number = null) =>
        new TreeDto { Id = $"{type}{id}", ParentId = parentId, Name = $"{name}", Number = $"{number}", Type = type };

    /// <summary>
    /// A null table yields no rows instead of throwing.
    /// </summary>
    private static IEnumerable<DataRow> Rows(DataTable table) => table?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>();
}
