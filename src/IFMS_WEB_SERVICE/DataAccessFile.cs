/*
 * Checks a caller's name and password against the PBS_USR and PBS_PASS app settings, then acts on
 * a match. ExportToXml saves the credentials in the session and redirects to IfmsWebService.aspx,
 * which checks them again before it builds the export. ImportXML passes the full text of a fixed
 * XML file to the IFMS.InsertXML stored procedure. On a mismatch, neither method does anything
 * further.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Data.SqlClient;
using System.Data;
using System.IO;

namespace IFMS_WEB_SERVICE
{
    public class DataAccessFile : System.Web.UI.Page
    {
        /// <summary>
        /// Throws if no dbconnection entry exists, because the indexer then returns null.
        /// </summary>
        string connect_db()
        {
          string conn = ConfigurationManager.ConnectionStrings
            ["dbconnection"].ConnectionString;
            return conn;
        }

        public void ExportToXml(string username,string password)
        { 
            try
            {
                string PBS_USR;
                string PBS_PASS;

                PBS_USR = ConfigurationManager.AppSettings["PBS_USR"];
                PBS_PASS = ConfigurationManager.AppSettings["PBS_PASS"];

                // String equality is ordinal and case-sensitive, and an absent setting is null, so
                // it matches only a null argument.
                if ((PBS_USR == username) && (PBS_PASS == password))
                {

                    // Stored before the redirect because the download page reads these session
                    // values to repeat the check.
                    GlobalVariables.User_Name = username;
                    GlobalVariables.User_Password = password;

                    // Redirect ends this response, and the export page then runs as a new request.
                    HttpContext.Current.Response.Redirect("~/IfmsWebService.aspx");

                }
                else
                {
                    string ERR = "ERR";
                }
            }
            catch (SqlException e)
            {
                string ErrMsg = "Extraction Error:";
                ErrMsg += e.Message;
                throw new Exception(ErrMsg);
            } 
        }

        public void ImportXML(string username, string password)
        {
            string PBS_USR;
            string PBS_PASS;
            string ERR = "";

            PBS_USR = ConfigurationManager.AppSettings["PBS_USR"];
            PBS_PASS = ConfigurationManager.AppSettings["PBS_PASS"];

            //Read XML File
            if ((PBS_USR == username) && (PBS_PASS == password))
            {
                // The whole file is read into memory and sent as a single parameter.
                string xmlFile =File.ReadAllText("C:\\IFMS_PBS_SERVICE\\EXPORTS\\20160614_0317PM_BudgetUploadFile.xml");

                using (SqlConnection con = new SqlConnection(connect_db()))
                {
                    using (SqlCommand cmd = new SqlCommand("IFMS.InsertXML"))
                    {
                        cmd.Connection = con;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@xml", xmlFile);
            
                        con.Open();
                        cmd.ExecuteNonQuery();
                        con.Close();
                    }
                }
            }
            else
            {
                ERR = "ERR";
            }
        }
    }
}
