/*
 * Exposes two web methods that pass a caller's name and password straight to a DataAccessFile
 * instance. ExportData starts the export through the session and a redirect, and ImportData
 * triggers the database import. Each service instance holds its own DataAccessFile.
 */
using System.ComponentModel;
using System.Web.Services;
using System.Web.UI.WebControls;
using System.Web;
using System.Web.UI;
using System.Data.SqlClient;


namespace IFMS_WEB_SERVICE
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ExportImportIFMdata : System.Web.Services.WebService
    {
        DataAccessFile dataObject = new DataAccessFile();

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Session is enabled because ExportToXml writes the credentials into the session, which
        /// would otherwise be null.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public void ExportData( string _userName, string password)
        {
            dataObject.ExportToXml(_userName,password); 
        }

        /// <summary>
        /// No session is needed here, because ImportXML only reads configuration, a file and the
        /// database.
        /// </summary>
        [WebMethod]
        public void ImportData(string _userName, string password)
        {
            dataObject.ImportXML(_userName, password);
        }


        #region Component Designer generated code

        //Required by the Web Services Designer 
        public ExportImportIFMdata()
            : base()
        {

            //This call is required by the Component Designer.
            InitializeComponent();
        }

        #endregion

        #region Component Designer generated code

        //Required by the Web Services Designer 
        private void InitializeComponent()
        {

        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components stays null, so only the base cleanup runs.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);

        }
        #endregion
    }
}
