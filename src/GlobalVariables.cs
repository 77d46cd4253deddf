using System.Web;
using System.Web.Services;

public static class GlobalVariables
{
    private static string curr_User_Name;
    private static string curr_User_Password;

    public static string User_Name
    {
        get
        {
            return curr_User_Name;
        }
        set
        {
            curr_User_Name = value;
        }
    }

    public static string User_Password
    {
        get
        {
            return curr_User_Password;
        }
        set
        {
            curr_User_Password = value;
        }
    }

}
