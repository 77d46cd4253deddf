/*
 * On page load, produces the budget export download when the session holds credentials that match
 * the PBS_USR and PBS_PASS app settings. Otherwise it sends the browser back to the service page.
 * The view's rows come back as XML, are saved under a timestamped name in the exports folder and
 * are then streamed to the client as an attachment. SQL errors are rethrown with an extraction
 * prefix.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.IO;
using System.Xml;

namespace IFMS_WEB_SERVICE
{
    public partial class IfmsWebService : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            ExportToXml_Download();
        }

        string connect_db()
        {
            string conn = ConfigurationManager.ConnectionStrings
              ["dbconnection"].ConnectionString;
            return conn;
        }

        public void ExportToXml_Download()
        {
            try
            {
                string PBS_USR;
                string PBS_PASS;
                string ERR = "";

                PBS_USR = ConfigurationManager.AppSettings["PBS_USR"];
                PBS_PASS = ConfigurationManager.AppSettings["PBS_PASS"];

                // The values come from the session written by ExportToXml. In a session without
                // them both are null, and the check fails unless the settings are also missing.
                if ((PBS_USR == GlobalVariables.User_Name) && (PBS_PASS == GlobalVariables.User_Password))
                {
                    // FOR XML RAW with ELEMENTS emits one BudgetUploadFile element per row, with
                    // each column as a child element, all inside a single BudgetUploadFile root.
                    string XMLquery = "SELECT Fund, FundingSource, VoteCostCentre, Spare1, Spare2, " +
"ProjectSubproject, Spare3, MTEF, Account, Amount FROM dbo.BudgetEstimateUpload_View FOR XML RAW('BudgetUploadFile'), ROOT('BudgetUploadFile'), ELEMENTS";
                    using (SqlConnection connection = new SqlConnection(connect_db()))
                    {
                        SqlCommand Command = new SqlCommand(XMLquery, connection);

                            connection.Open();
                            XmlReader xmlrdr = Command.ExecuteXmlReader();

                            XmlDocument doc = new XmlDocument();

                            while (xmlrdr.Read())
                            {
                                doc.Load(xmlrdr);
                            }
                            
                              DateTime currDate = DateTime.Now;
                              // hh is a 12-hour clock and tt adds AM or PM, so 15:17 gives 0317PM
                              // in the name.
                              string ImportFile = currDate.ToString("yyyyMMdd_hhmmtt") + "_" + "BudgetUploadFile.xml";

                              // Create File from ASPX page
                              String filepath = "C:\\IFMS_PBS_SERVICE\\EXPORTS\\_BudgetUploadFile.xml";
                              // Keeps the path up to and including the last backslash, dropping
                              // _BudgetUploadFile.xml so only the folder remains.
                              string lastFolder = filepath.Substring(0, filepath.LastIndexOf("\\") + 1);
                              String FileToLoadPath = lastFolder + ImportFile;
                              doc.Save(FileToLoadPath);

                              Response.ContentType = "text/xml";
                              // The browser sees the fixed name BudgetUploadFile.xml, while the
                              // timestamped copy stays on disk.
                              Response.AppendHeader("Content-Disposition", "attachment; filename=BudgetUploadFile.xml");
                              Response.TransmitFile(FileToLoadPath);
                              Response.End();
                            
                      
                    }
                }
                else
                {
                    System.Web.HttpContext.Current.Response.Redirect("~/ExportImportIFMdata.asmx");
                }
            }
            catch (SqlException e)
            {
                string ErrMsg = "Extraction Error:";
                ErrMsg += e.Message;
                throw new Exception(ErrMsg);
            } 
        }

    }
}
