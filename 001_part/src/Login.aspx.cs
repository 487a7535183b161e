/*
 * Builds the login page: localized labels, the price, a language selector, the terms-of-use box
 * and a client-side script that fills in the terms text. If the session holds a client IP,
 * Page_Load also tries to log that machine in directly. On success it registers the client
 * globally and redirects; otherwise it shows an error. The language handlers set the site's
 * current language and redirect back to Login.aspx, so the page reloads in that language. At
 * prerender, RegisterScript puts the terms texts into the script and, if load set an error, shows
 * the error div as a modal jQuery dialog.
 */
using System;
using System.Net;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public partial class _Login : System.Web.UI.Page
{
    /// <summary>
    /// Template for string.Format in RegisterScript: doubled braces come out as single JavaScript
    /// braces, and {0}/{1} get the paid and free terms text, picked by ab_TouMode. The text area is
    /// the page height minus 252 px.
    /// </summary>
    private static string ScriptBlock
    {
        get
        {
            return
        @"<script type=""text/javascript"">
					/* <![CDATA[ */
					
								
					function ShowTOU(ab_Visible, ab_TouMode)
					{{
							lk_BoxDiv = document.getElementById(""TermsAndConditionsBoxDiv"");
							lk_BoxDiv.style.display = ab_Visible ? ""block"" : ""none""; 
							
							lk_DescriptionDiv = document.getElementById(""TOUDescriptionDiv"");
							lk_DescriptionDiv.style.display = ab_Visible ? ""block"" : ""none"";
							
							lk_TextDiv = document.getElementById(""TOUTextDiv"");
							
							if (ab_Visible)
								lk_TextDiv.innerHTML = ab_TouMode ? ""{0}"" : ""{1}"";
							
							li_PageHeight = GetPageHeight();

							lk_BoxDiv.style.height = li_PageHeight + ""px"";
							lk_TextDiv.style.height = (li_PageHeight - 252) + ""px"";
					}}
 
					function GetPageHeight() {{
						var li_ScrollHeight = 0;
						if (window.innerHeight && window.scrollMaxY) {{
							li_ScrollHeight = window.innerHeight + window.scrollMaxY;
						}} else if (document.body.scrollHeight > document.body.offsetHeight) {{
							li_ScrollHeight = document.body.scrollHeight;
						}} else {{
							li_ScrollHeight = document.body.offsetHeight;
						}}
						
						var li_WindowHeight = 0;
						if (self.innerHeight) {{
							li_WindowHeight = self.innerHeight;
						}} else if (document.documentElement && document.documentElement.clientHeight) {{
							li_WindowHeight = document.documentElement.clientHeight;
						}} else if (document.body) {{
							li_WindowHeight = document.body.clientHeight;
						}}
						
						var li_PageHeight = 0;
						if (li_ScrollHeight < li_WindowHeight) {{
							li_PageHeight = li_WindowHeight;
						}} else {{
							li_PageHeight = li_ScrollHeight;
						}}
						
						return li_PageHeight;
					}}
					/* ]]> */
					</script>";
        }
    }

    private string TOU
    {
        get
        {
            return k_Tools.LoadString(40036);
        }
    }

    protected void Page_Load(System.Object sender, System.EventArgs e)
    {
        Page.Title = Global.SiteCafe.LoadString(40034);

        MasterPages_LorsatroMasterPage lorsatroMasterPage =
            (MasterPages_LorsatroMasterPage)Page.Master;

        FreeSitesLbl.Text = k_Tools.LoadString(41910);

        // The price is shown only when at least one paid access mode is on, for example "<label>:
        // € 2" if PerHour is 2.
        if (k_Config.Instance.CodeAccess || k_Config.Instance.PayPalAccess || k_Config.Instance.LoginAccess)
        {
            PriceLbl.Text = k_Tools.LoadString(2041) + @": " + k_Config.Instance.CurrencySign + " " + Global.PerHour;
        }
        else
        {
            PriceLbl.Visible = false;
        }

        NoScriptDiv.InnerHtml = k_Tools.LoadString(40033);

        if (k_Config.Instance.ShowTermsOfUse)
        {
            TouBox.InnerHtml = string.Format(k_Tools.LoadString(40005), "true");
        }

        // Items are added only on the first request, so postbacks don't add them again. The values
        // are the same language ids that the click handlers below set (7 German, 9 English, 25
        // Russian, 10 Spanish, 12 French, 31 Turkish).
        if (!IsPostBack)
        {
            LanguageDrp.Items.Add(new ListItem("German", "7"));
            LanguageDrp.Items.Add(new ListItem("English", "9"));
            LanguageDrp.Items.Add(new ListItem("Russian", "25"));
            LanguageDrp.Items.Add(new ListItem("Spanish", "10"));
            LanguageDrp.Items.Add(new ListItem("French", "12"));
            LanguageDrp.Items.Add(new ListItem("Turkish", "31"));
            LanguageDrp.SelectedValue = Global.SiteCafe.CurrentLanguage.ToString();

            // Each column is 322 px wide: one for free sites if there are any, plus one per pair
            // of access modes, rounded up by integer division. With free sites and AccessCount 3
            // the width is 322 + (4/2)*322 = 966 px.
            LoginContainer.Style.Add(HtmlTextWriterStyle.Width,
                Unit.Pixel(((k_Config.Instance.FreeSites.Count>0)?322:0) + ((k_Config.Instance.AccessCount + 1) / 2) * 322).ToString());

            TitleLbl.Text = k_Config.Instance.Title;

            LanguageDiv.Visible = k_Config.Instance.ShowLanguages;
            LanguageSpn.InnerText = k_Tools.LoadString(42000);
            LogoImg.ImageUrl = string.Format("~/Images/Gfx/{0} ", k_Config.Instance.CompanyLogo);

            if (k_Config.Instance.FreeSites.Count == 0)
            {
                MiddleContent.Visible = false;
            }
        }

        if (Request.Params["PayPalError"] != null)
        {
            // The query value is HTML-encoded before it goes into InnerHtml.
            ErrorLbl.InnerHtml = "PayPal Error: " + HttpUtility.HtmlEncode(Request.Params["PayPalError"]);
        }
		//----------------------------------------------------------------------------
        //	GATEWAY CONNECT
		//----------------------------------------------------------------------------
        string lastUrl = Request.QueryString["origUrl"];
        // The origUrl is kept in the session for later requests; the redirect below uses only this
        // request's value.
        if (lastUrl != null)
        {
            Session["origUrl"] = lastUrl;
        }

        // The direct login runs only when the session has a ClientIp; IPAddress.Parse throws if
        // that string is malformed.
        string x_Ip = (string)Session["ClientIp"];
        if (x_Ip != null)
        {
            IPAddress ip = IPAddress.Parse(x_Ip);
            // Each load with an IP stores a fresh Client with code "empty" in the session,
            // replacing any earlier one.
            Client thisClient = new Client(ip, "empty");
            Session["client"] = thisClient;
			
            if (thisClient.IsSCClientConnected())
            {
				// Results other than SUCCESS and INVALID_GROUP set no error text here, so the page
				// just renders.
				int i_Result = thisClient.VerifyExt();
					#region SUCCESS
					if (i_Result == (int)k_SCClient.r_Error.SUCCESS)
					{
						// If a client is already registered under this IP hash, its code carries
						// over to the new Client that replaces it.
						Client client = (Client)Global.Clients[ip.GetHashCode()];
						string code = thisClient.Code;

						if (client != null)
						{
							code = client.Code;
						}

						thisClient.Code = code;
						thisClient.Session = Session;
						Global.AddClient(ip, thisClient);

						if (lastUrl != null)
						{
							// Redirect with true ends the request, so nothing after it runs.
							Response.Redirect(lastUrl, true);
						}
						else
						{
							Response.Redirect("Success.aspx", true);
						}
					}
					#endregion SUCCESS

					#region INVALID_GROUP
					else if ((int)k_SCClient.r_Error.INVALID_GROUP == i_Result)
					{
						ErrorLbl.InnerHtml = "Error: " + thisClient.Message;
						// Note: When a user use CLIENT WITH GROUP and no GROUP has been assign we should break.
						return;
					}
					#endregion INVALID_GROUP
            }
            else
            {
                ErrorLbl.InnerHtml = "Error: " + thisClient.Message;
            }
        }
    }
	//----------------------------------------------------------------------------

    #region Language Change
    public void LanguageDrp_OnSelectedIndexChanged(object sender, System.EventArgs e)
    {
        // SelectedValue is one of the numeric ids added on the first load; int.Parse would throw
        // on anything else.
        Global.SiteCafe.CurrentLanguage = int.Parse((sender as DropDownList).SelectedValue);
        Response.Redirect("Login.aspx");
    }

    public void Russian_Click(object sender, EventArgs e)
    {
        Global.SiteCafe.CurrentLanguage = 25;
        Response.Redirect("Login.aspx");
    }

    public void German_Click(object sender, EventArgs e)
    {
        Global.SiteCafe.CurrentLanguage = 7;
        Response.Redirect("Login.aspx");
    }

    public void Spanish_Click(object sender, EventArgs e)
    {
        Global.SiteCafe.CurrentLanguage = 10;
        Response.Redirect("Login.aspx");
    }

    public void English_Click(object sender, EventArgs e)
    {
        Global.SiteCafe.CurrentLanguage = 9;
        Response.Redirect("Login.aspx");
    }

    public void French_Click(object sender, EventArgs e)
    {
        Global.SiteCafe.CurrentLanguage = 12;
        Response.Redirect("Login.aspx");
    }

    /// <summary>
    /// Uses the same id, 31, as the Turkish dropdown entry.
    /// </summary>
    public void Turkey_Click(object sender, EventArgs e)
    {
        Global.SiteCafe.CurrentLanguage = 31;
        Response.Redirect("Login.aspx");
    }
    #endregion Language Change

    protected override void OnPreRender(EventArgs e)
    {
        RegisterScript();
        base.OnPreRender(e);
    }

    private void RegisterScript()
    {
        ClientScriptManager cs = Page.ClientScript;

        if (!cs.IsClientScriptBlockRegistered(GetType(), "LoginKeyPress"))
        {
            // Each text is made to fit a double-quoted JavaScript string: newlines become <br />,
            // quotes are backslash-escaped and CRs are dropped. For example, "a\r\nb" becomes
            // "a<br />b".
            string script = string.Format(ScriptBlock,
                TOU.Replace("\n", "<br />").Replace("\"", "\\\"").Replace("\r", ""),
                k_Config.Instance.FreeTOU.Replace("\n", "<br />").Replace("\"", "\\\"").Replace("\r", ""));
            cs.RegisterClientScriptBlock(this.GetType(), "LoginKeyPress", script, false);
        }

        // ErrorLbl can only be set during Page_Load (PayPal or login error), and prerender runs
        // after that, so the check sees every source.
        if (!string.IsNullOrEmpty(ErrorLbl.InnerHtml))
        {
            ErrorDiv.Visible = true;
            // true makes ASP.NET add the script tags; $(function) opens the dialog only once the
            // document is ready.
            Page.ClientScript.RegisterClientScriptBlock(typeof(HtmlGenericControl), "Error",
                string.Format(@"$(function() {{
					$('#{0}').dialog({{
						bgiframe: true,
						modal: true,
						title: 'Error',
						overlay: {{opacity: 0.5, background: 'black'}},
						buttons: {{
							Ok: function() {{
								$(this).dialog('close');
							}}
						}}
					}});
				}});", ErrorDiv.ClientID), true);
        }
        else
        {
            ErrorDiv.Visible = false;
        }
    }
}
