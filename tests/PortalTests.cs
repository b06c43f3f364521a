/*
 * End-to-end tests that drive the running portal over HTTP at a fixed local address. They check
 * its pages, the system_audit table in a local PostgreSQL database, the log file and the exported
 * workbook. SignIn opens Login.aspx with a user id and stores the returned page. Post replays that
 * page's view state and event validation with the given fields, so it must follow SignIn. The
 * client's default handler keeps cookies, so the session created at sign-in carries into later
 * requests. In the seeded data, user 1 sees everything, user 2 sees only part, and user 3 is
 * refused.
 */
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Npgsql;
using Xunit;

public class PortalTests {
    readonly HttpClient client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/") };
    string page = "";

    string SignIn(int user) => page = client.GetStringAsync($"Login.aspx?user={user}&ReturnUrl=/Default.aspx").Result;

    string Post(string fields) {
        // Takes the value attribute of the element with the given id from the last signed-in page,
        // or an empty string if it is absent, and escapes it for the form body.
        string Hidden(string name) => Uri.EscapeDataString(Regex.Match(page, $"id=\"{name}\" value=\"(.*?)\"").Groups[1].Value);
        var form = new StringContent($"__VIEWSTATE={Hidden("__VIEWSTATE")}&__EVENTVALIDATION={Hidden("__EVENTVALIDATION")}&{fields}", null, "application/x-www-form-urlencoded");
        return client.PostAsync("Default.aspx", form).Result.Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Returns the first column of the first row, using a new data source on each call.
    /// </summary>
    static object Db(string sql) => NpgsqlDataSource.Create("Host=127.0.0.1;Database=timetrack;Username=postgres;Password=postgres").CreateCommand(sql).ExecuteScalar();

    /// <summary>
    /// Collects every text run between the marker and the next '&lt;', joined with commas, such as
    /// column headers after col"&gt;.
    /// </summary>
    static string Texts(string html, string before) => string.Join(",", Regex.Matches(html, before + "(.*?)<").Select(match => match.Groups[1].Value));

    [Fact]
    public void ValidateUserAccess_SendsToSignInOrAlerts() {
        // HttpClient follows the redirect, so the final request URI shows where an anonymous
        // request was sent.
        Assert.EndsWith("Login.aspx?msg=SessionExpired&ReturnUrl=%2fDefault.aspx", client.GetAsync("Default.aspx").Result.RequestMessage.RequestUri.ToString());
        Assert.Equal("<script>alert(\"Warning: Access denied.\");location.href=\"/Login.aspx\";</script>", SignIn(3));
    }

    [Fact]
    public void AddViewPageAudit_WritesFourDescriptionsAndLog() {
        SignIn(1);
        // Reads the newest audit row and joins its four description columns with '|'.
        Assert.Equal("Viewed Employees|Viewed Employees|Viewed Employees|Viewed Employees", Db("select concat_ws('|', desc_pt, desc_en, desc_fr, desc_es) from system_audit order by id desc limit 1"));
        Assert.EndsWith("User 1 opened /Default.aspx\n", File.ReadAllText("../../../../src/App_Data/portal.log"));
    }

    [Fact]
    public void AddConsultReportAudit_NamesSelectedEmployeesAndDates() {
        SignIn(1);
        // %24 is $, so employees$0, $1 and $4 check the list items at those positions: one
        // department and two employees. Only the two employees' numbers appear in the audit text.
        Post("report=Report&employees%240=Department1&employees%241=Employee1&employees%244=Employee3");
        Assert.Equal("Report 101, 201 from 01/01/2026 to 31/01/2026", Db("select desc_en from system_audit order by id desc limit 1"));
    }

    [Fact]
    public void GetSelectedItems_LeavesDepartmentsOut() {
        SignIn(1);
        var audits = Db("select count(*) from system_audit");
        // Only a department is checked, so the audit row count must stay the same.
        Post("report=Report&employees%240=Department1");
        Assert.Equal(audits, Db("select count(*) from system_audit"));
    }

    [Fact]
    public void ConfigureGridResources_ShowsEditColumnsOnlyWithTheFunction() {
        // User 1 also gets the Edit and Active columns, and user 2 gets only the read-only ones.
        Assert.Equal("Edit,Active,Number,Name,Department,Born", Texts(SignIn(1), "col\">"));
        Assert.Equal("Number,Name,Department,Born", Texts(SignIn(2), "col\">"));
    }

    [Fact]
    public void ConfigureButtonVisibility_HidesExportWithoutTheFunction() {
        Assert.Contains("name=\"export\"", SignIn(1));
        Assert.DoesNotContain("name=\"export\"", SignIn(2));
    }

    [Fact]
    public void DownloadExcelFile_WritesTheEmployees() {
        SignIn(1);
        // The export response opens the file through window.open. Column 2 of the first worksheet
        // holds the number header and then one number per employee.
        var url = Regex.Match(Post("export=Excel"), "window.open\\('(.*?)'").Groups[1].Value;
        using var workbook = new XLWorkbook(new MemoryStream(client.GetByteArrayAsync(url).Result));
        Assert.Equal("number,101,102,201", string.Join(",", workbook.Worksheet(1).Column(2).CellsUsed().Select(cell => cell.GetString())));
    }

    [Fact]
    public void RefreshEmployeesDepartmentsData_BuildsTreeOfGivenDepartments() {
        // User 1 sees every department, including one with no employees; user 2 sees only its
        // assigned department and that department's employee.
        Assert.Equal("Sales,Maria Silva,Joao Costa,Support,Luis Pinto,Finance", Texts(SignIn(1), "employees_\\d+\">"));
        Assert.Equal("Support,Luis Pinto", Texts(SignIn(2), "employees_\\d+\">"));
    }

    [Fact]
    public void RefreshCostCenterTasksData_BuildsCostCenterTaskTree() {
        // Each cost center is followed by its tasks, in the order that GetAllCentrosCusto returns
        // them.
        Assert.Equal("Internal,Meetings,Training,Client projects,Development", Texts(SignIn(1), "costCenters_\\d+\">"));
    }
}
