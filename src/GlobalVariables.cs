/*
 * Stores the user name and password in the ASP.NET session so later requests can read them.
 */
using System.Web;
using System.Web.Services;

public static class GlobalVariables
{
    public static string User_Name
    {
        get
        {
            // The cast yields null if the key was never set in this session.
            return (string)HttpContext.Current.Session["User_Name"];
        }
        set
        {
            HttpContext.Current.Session["User_Name"] = value;
        }
    }

    public static string User_Password
    {
        get
        {
            return (string)HttpContext.Current.Session["User_Password"];
        }
        set
        {
            HttpContext.Current.Session["User_Password"] = value;
        }
    }

}
