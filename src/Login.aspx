<%@ Page Language="C#" Inherits="BasePage" %>
<%-- Stand-in for the portal's sign-in service: signs in the user id it is given. --%>
<script runat="server">
    void Page_Load() {
        if (Request["user"] == null) {
            Response.Write(Shared.Rm_GetString(Request["msg"] + "", "EN"));
            return;
        }
        TimeTrackLogic = new time.track.logic.TimeTrackLogic(int.Parse(Request["user"]));
        Response.Redirect(Request["ReturnUrl"] ?? TimeTrackLogic.Logic.EmployeeDetails.HomeUrl);
    }
</script>
