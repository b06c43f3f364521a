/*
 * A base class for portal pages, built on BasePage, that collects chores the pages share. It
 * checks that the session and logic object exist and that the user holds a required function, and
 * it writes audit entries in PT, EN, FR and ES. It also localizes DevExpress grid text, hides
 * controls by permission, and exports a DataTable to an Excel file opened in a new window.
 * Finally, it reloads cached employee, department and cost-center data and rebuilds the selection
 * trees. ValidateUserAccess tests for a new session or a null TimeTrackLogic, which the other
 * members dereference without checking.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.UI;
using ClosedXML.Excel;
using DevExpress.Web;
using DevExpress.Web.ASPxTreeList;
using time.track.logic;
using time.track.logic.Dtos;
using utils = time.track.utils;

public class BasePageExtended : BasePage {
    public BasePageExtended() { }
    
    /// <summary>
    /// An empty requiredOid skips the permission test, so only session validity is checked. Either
    /// failure writes its redirect or alert and then ends the response.
    /// </summary>
    protected bool ValidateUserAccess(string requiredOid = "") {
        if (Session.IsNewSession || TimeTrackLogic == null) {
            RedirectToLoginN("SessionExpired", Request.Url.LocalPath);
            Response.End();
            return false;
        }
        
        // A logged-in user lacking the function gets an alert whose target is their own home URL
        // rather than the login page.
        if (!string.IsNullOrEmpty(requiredOid) && !TimeTrackLogic.Logic.FunctionExists(requiredOid)) {
            ShowAlertBox(time.track.logic.Resources.Localization.Resx.YouAreNotAllowedToAccessThisPage, "Warning", TimeTrackLogic.Logic.EmployeeDetails.HomeUrl);
            Response.End();
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// The localized "ViewPage" text is a format string whose placeholder receives the page name
    /// localized in the same culture, so each language's description stays in one language.
    /// </summary>
    protected void AddViewPageAudit(string pageKey) {
        var descPt = string.Format(Shared.Rm_GetString("ViewPage", "PT"), Shared.Rm_GetString(pageKey, "PT"));
        var descEn = string.Format(Shared.Rm_GetString("ViewPage", "EN"), Shared.Rm_GetString(pageKey, "EN"));
        var descFr = string.Format(Shared.Rm_GetString("ViewPage", "FR"), Shared.Rm_GetString(pageKey, "FR"));
        var descEs = string.Format(Shared.Rm_GetString("ViewPage", "ES"), Shared.Rm_GetString(pageKey, "ES"));
        
        // This is the same audit-type identifier that AddConsultReportAudit passes, and the source
        // is always "Portal".
        TimeTrackLogic.Logic.Core.addSystemAudit(
            "4a6e396f-1d89-4f5d-b315-097aa408b859",
            descPt, descEn, descFr, descEs,
            TimeTrackLogic.Logic.EmployeeDetails.User.IdUsers.ToString(),
            "Portal"
        );
        
        SaveLog(Request.Url.AbsolutePath);
    }
    
    /// <summary>
    /// The audit is skipped when nothing is selected. Department entries are filtered out, so with
    /// employees 12 and 40 and one department selected, the text is "12, 40". If only departments
    /// are selected, the text is empty but the audit is still written.
    /// </summary>
    public void AddConsultReportAudit(string pageKey, DateTime startDate, DateTime endDate) {
        if (TimeTrackLogic.Logic.EmployeeDetails.ListTreeEmployeesSelected.Count > 0) {
            var employeesText = string.Join(", ", 
                TimeTrackLogic.Logic.EmployeeDetails.ListTreeEmployeesSelected
                    .Where(item => item.Type == utils.Enums.TreeChildType.Employee)
                    .Select(item => item.Number));
                    
            // The three arguments fill placeholders 0, 1 and 2 of the resource text. Because only
            // the PT argument array is given, the other three cultures reuse it.
            AddSystemAudit(
                pageKey,
                "4a6e396f-1d89-4f5d-b315-097aa408b859",
                TimeTrackLogic.Logic.EmployeeDetails.User.IdUsers.ToString(),
                new object[] { employeesText, SharedUtils.DateTimeToStringOnlyDate(startDate), SharedUtils.DateTimeToStringOnlyDate(endDate) }
            );
        }
    }
    
    /// <summary>
    /// Any culture without its own arguments falls back to the PT arguments. PT itself defaults to
    /// an empty array, so a call without arguments needs resource text with no placeholders.
    /// </summary>
    protected void AddSystemAudit(string resourceKey, string auditType, string userId, 
            object[] argsPT = null, object[] argsEN = null, object[] argsFR = null, object[] argsES = null) {
        argsPT = argsPT ?? new object[0];
        argsEN = argsEN ?? argsPT;
        argsFR = argsFR ?? argsPT;
        argsES = argsES ?? argsPT;
        
        // This local function captures resourceKey, so all four descriptions come from the same
        // key in different cultures.
        string GenerateDescription(string culture, object[] args) {
            return string.Format(Shared.Rm_GetString(resourceKey, culture), args);
        }
        
        var descPt = GenerateDescription("PT", argsPT);
        var descEn = GenerateDescription("EN", argsEN);
        var descFr = GenerateDescription("FR", argsFR);
        var descEs = GenerateDescription("ES", argsES);
        
        TimeTrackLogic.Logic.Core.addSystemAudit(
            auditType,
            descPt, descEn, descFr, descEs,
            userId,
            "Portal"
        );
    }
    
    /// <summary>
    /// Pager, group-panel, empty-row and loading texts come from the current culture's resources
    /// before the column captions are set.
    /// </summary>
    protected void ConfigureGridResources(ASPxGridView gridView, string editOid, string deleteOid) {
        gridView.SettingsPager.Summary.Text = time.track.logic.Resources.Localization.Resx.NoDataForPages;
        gridView.SettingsText.GroupPanel = time.track.logic.Resources.Localization.Resx.GroupColumns;
        gridView.SettingsText.EmptyDataRow = time.track.logic.Resources.Localization.Resx.NoData;
        gridView.SettingsLoadingPanel.Text = time.track.logic.Resources.Localization.Resx.Refresh;
        gridView.SettingsPager.AllButton.Text = time.track.logic.Resources.Localization.Resx.AllF;
        gridView.SettingsPager.Summary.AllPagesText = time.track.logic.Resources.Localization.Resx.Page02Records;
        gridView.SettingsPager.NextPageButton.Text = time.track.logic.Resources.Localization.Resx.Next;
        gridView.SettingsPager.PrevPageButton.Text = time.track.logic.Resources.Localization.Resx.Previous;
        
        UpdateGridViewColumnsCaptions(gridView, editOid, deleteOid);
    }
    
    /// <summary>
    /// Columns are matched by their Name property, not their field name. Text columns missing from
    /// this map keep their designer caption.
    /// </summary>
    private void UpdateGridViewColumnsCaptions(ASPxGridView gridView, string editOid, string deleteOid) {
        var columnMappings = new Dictionary<string, string> {
            ["edit"] = time.track.logic.Resources.Localization.Resx.Edit,
            ["btEnableDisable"] = time.track.logic.Resources.Localization.Resx.EnableDisable,
            ["number"] = time.track.logic.Resources.Localization.Resx.Number,
            ["department"] = time.track.logic.Resources.Localization.Resx.Department,
            ["name"] = time.track.logic.Resources.Localization.Resx.Name,
            ["city"] = time.track.logic.Resources.Localization.Resx.City,
            ["profileName"] = time.track.logic.Resources.Localization.Resx.MonthlyPlan,
            ["rhEmployeeNumber"] = time.track.logic.Resources.Localization.Resx.ErpCode
        };
        
        foreach (var column in gridView.Columns.OfType<GridViewDataTextColumn>()) {
            if (columnMappings.TryGetValue(column.Name, out string caption)) {
                column.Caption = caption;
                
                // Set visibility based on permissions
                if (column.Name == "edit" || column.Name == "btEnableDisable") {
                    // Both the edit and enable/disable columns depend on editOid alone. Columns
                    // outside the map are never hidden here.
                    column.Visible = TimeTrackLogic.Logic.FunctionExists(editOid);
                }
            }
        }
        
        // Handle special date column
        foreach (var dateColumn in gridView.Columns.OfType<GridViewDataDateColumn>()) {
            // The birth-date column is a date column, so the text-column loop above never reaches
            // it.
            if (dateColumn.Name == "dateBirth") {
                dateColumn.Caption = time.track.logic.Resources.Localization.Resx.Birthdate;
            }
        }
    }
    
    protected void ConfigureButtonVisibility(ASPxButton button, string requiredOid) {
        button.Visible = TimeTrackLogic.Logic.FunctionExists(requiredOid);
    }
    
    protected void DownloadExcelFile(string nameForFile, DataTable export) {
        // The folder lives under the application root, so the files it holds can be reached by the
        // URL built below.
        var downloadDir = Path.Combine(Server.MapPath("~"), "Downloads", "Excel");
        
        if (!Directory.Exists(downloadDir)) {
            Directory.CreateDirectory(downloadDir);
        }
        
        // The timestamp gives names such as Report_yyyy-MM-dd_HHmmss.xlsx, with a resolution of
        // one second.
        var fileName = Path.Combine(downloadDir, $"{nameForFile}_{DateTime.Now:yyyy-MM-dd_HHmmss}.xlsx");
        
        utils.Shared.Log.Debug($"FileName: {fileName}");
        
        using (var workbook = new XLWorkbook()) {
            workbook.Worksheets.Add(export, nameForFile);
            // Worksheet 1 is the sheet just added from the DataTable, and its column widths are
            // fitted to the data.
            workbook.Worksheet(1).Columns().AdjustToContents();
            workbook.SaveAs(fileName);
        }
        
        if (File.Exists(fileName)) {
            // PortalUrl is joined without a separator, so it must end with a slash and point at
            // the application root for the link to match downloadDir.
            var url = TimeTrackLogic.PortalUrl + "Downloads/Excel/" + Path.GetFileName(fileName);
            ScriptManager.RegisterStartupScript(this, GetType(), "OpenWindow", $"window.open('{url}','_blank');", true);
        }
    }
    
    /// <summary>
    /// Passing TreeChildType.None keeps every selected item. Nodes whose DataItem is not a TreeDto
    /// are always dropped.
    /// </summary>
    public List<TreeDto> GetSelectedItems(ASPxTreeList treeList, utils.Enums.TreeChildType type = utils.Enums.TreeChildType.None) {
        return treeList.GetSelectedNodes()
            .Select(node => node.DataItem as TreeDto)
            .Where(dto => dto != null && (type == utils.Enums.TreeChildType.None || dto.Type == type))
            .ToList();
    }
    
    /// <summary>
    /// Each flag refetches that list from the database for the current user. Whichever way the
    /// flags are set, the trees are rebuilt from whatever the cache then holds.
    /// </summary>
    public void RefreshEmployeesDepartmentsData(bool loadEmployees, bool loadDepartments) {
        if (loadEmployees) {
            TimeTrackLogic.Logic.Parameters.AllAuxTab.Employees = 
                TimeTrackLogic.Logic.DbMethods.getAllEmployeesDetails(TimeTrackLogic.Logic.EmployeeDetails.User.IdUsers.ToString(), false, false);
        }
        
        if (loadDepartments) {
            TimeTrackLogic.Logic.Parameters.AllAuxTab.Departments = 
                TimeTrackLogic.Logic.DbMethods.getAllDepartments(TimeTrackLogic.Logic.EmployeeDetails.User.IdUsers.ToString());
            
            // The department list is rebuilt with the admin flag right after the fetch, so it
            // matches the new data before the trees read it.
            TimeTrackLogic.Logic.Parameters.AllAuxTab.LoadListDepartments(TimeTrackLogic.Logic.EmployeeDetails.Role.IsAdmin);
        }
        
        (TimeTrackLogic.Logic.EmployeeDetails.ListTreeDepartments, TimeTrackLogic.Logic.EmployeeDetails.ListTreeDepartmentsEmployees) = 
            Utils.GetDepartmentsEmployeesTree(TimeTrackLogic.Logic);
    }
    
    /// <summary>
    /// Only the cost-center list is refetched, when its flag is set. The cost-center and task trees
    /// are rebuilt on every call.
    /// </summary>
    public void RefreshCostCenterTasksData(bool loadTasks, bool loadCostCenters) {
        if (loadCostCenters) {
            TimeTrackLogic.Logic.Parameters.AllAuxTab.CostCenter = 
                TimeTrackLogic.Logic.DbMethods.GetAllCentrosCusto(TimeTrackLogic.Logic.EmployeeDetails.User.IdUsers.ToString());
        }
        
        (TimeTrackLogic.Logic.EmployeeDetails.ListTreeCostCenter, TimeTrackLogic.Logic.EmployeeDetails.ListTreeCostCenterTasks) = 
            Utils.GetCostCenterTask(TimeTrackLogic.Logic);
    }
}
