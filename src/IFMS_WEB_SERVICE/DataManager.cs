/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace IFMS_WEB_SERVICE
{
    public class DataManager
    {
        public DataManager()
        {
        }
    }
}
