<%@ Page Language="C#" Inherits="BasePageExtended" %>
<script runat="server">
    void Page_Load() {
        if (!ValidateUserAccess("employees.view")) return;
        var logic = TimeTrackLogic.Logic;
        if (!IsPostBack) {
            AddViewPageAudit("Employees");
            RefreshEmployeesDepartmentsData(true, true);
            RefreshCostCenterTasksData(false, true);
        }
        ConfigureGridResources(grid, "employees.edit", "employees.edit");
        ConfigureButtonVisibility(export, "employees.export");
        grid.DataSource = logic.Parameters.AllAuxTab.Employees;
        employees.DataSource = logic.EmployeeDetails.ListTreeDepartmentsEmployees;
        costCenters.DataSource = logic.EmployeeDetails.ListTreeCostCenterTasks;
        if (!IsPostBack) DataBind();
    }

    void Export(object sender, EventArgs e) {
        DownloadExcelFile("Employees", TimeTrackLogic.Logic.Parameters.AllAuxTab.Employees);
    }

    void Report(object sender, EventArgs e) {
        TimeTrackLogic.Logic.EmployeeDetails.ListTreeEmployeesSelected = GetSelectedItems(employees, time.track.utils.Enums.TreeChildType.Employee);
        AddConsultReportAudit("EmployeesReport", DateTime.Parse(start.Text), DateTime.Parse(end.Text));
    }
</script>
<form runat="server">
    <asp:ScriptManager runat="server" />
    <dx:ASPxGridView ID="grid" runat="server" AutoGenerateColumns="false">
        <Columns>
            <dx:GridViewDataTextColumn Name="edit" DataField="id" />
            <dx:GridViewDataTextColumn Name="btEnableDisable" DataField="active" />
            <dx:GridViewDataTextColumn Name="number" DataField="number" />
            <dx:GridViewDataTextColumn Name="name" DataField="name" />
            <dx:GridViewDataTextColumn Name="department" DataField="department" />
            <dx:GridViewDataDateColumn Name="dateBirth" DataField="date_birth" />
        </Columns>
    </dx:ASPxGridView>
    <dx:ASPxButton ID="export" runat="server" Text="Excel" OnClick="Export" />
    <dx:ASPxTreeList ID="employees" runat="server" DataTextField="Name" DataValueField="Id" />
    <asp:TextBox ID="start" runat="server" Text="2026-01-01" />
    <asp:TextBox ID="end" runat="server" Text="2026-01-31" />
    <dx:ASPxButton ID="report" runat="server" Text="Report" OnClick="Report" />
    <dx:ASPxTreeList ID="costCenters" runat="server" DataTextField="Name" DataValueField="Id" />
</form>
