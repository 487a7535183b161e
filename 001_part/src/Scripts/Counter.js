// The counter window: the browser asks before it closes (gs_ConfirmClose), and Logout asks
// before it logs out (gs_ConfirmLogout). Counter.aspx sets both texts.
function CloseIt() {
    return gs_ConfirmClose;
}

function Logout() {
    if (confirm(gs_ConfirmLogout)) {
        window.onbeforeunload = null;
        location.href = 'Scripts/Default.aspx';
    }
}
