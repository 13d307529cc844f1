// Written for the missing legacy runtime PelteLinMySQL.NET: the VB string helper the callers use.
namespace PelteLinMySQL.NET
{
    public static class clsVB
    {
        /// <summary>
        /// The character with this code as a string, like VB's Chr (e.g. Chr(0) is "\0").
        /// </summary>
        public static string Chr(int charCode)
        {
            return ((char)charCode).ToString();
        }
    }
}
